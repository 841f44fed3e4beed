// Stand-in for Mono's xsp4 web server: one request of the HttpListener, as System.Web's runtime reads and answers it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web;
using Microsoft.Win32.SafeHandles;

namespace Xsp4
{
    public class WorkerRequest : HttpWorkerRequest
    {
        private readonly HttpListenerContext context;
        private readonly string filePath, pathInfo;
        private static readonly string[] DefaultPages = { "Default.aspx", "default.aspx", "index.aspx", "index.html", "index.htm" };
        private EndOfSendNotification endOfSend;
        private object endOfSendData;

        public WorkerRequest(HttpListenerContext context)
        {
            this.context = context;
            // A folder is served by its default page; a path that runs on past a file (Service.asmx/Method) is split
            // into the file's path and the rest.
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            foreach (string page in DefaultPages)
                if (path.EndsWith("/") && File.Exists(MapPath(path + page))) { path += page; break; }
            filePath = path;
            pathInfo = string.Empty;
            for (int slash = path.IndexOf('/', 1); slash > 0; slash = path.IndexOf('/', slash + 1))
            {
                if (File.Exists(MapPath(path.Substring(0, slash))))
                {
                    filePath = path.Substring(0, slash);
                    pathInfo = path.Substring(slash);
                    break;
                }
            }
        }

        public override string GetUriPath() { return filePath + pathInfo; }
        public override string GetFilePath() { return filePath; }
        public override string GetPathInfo() { return pathInfo; }
        public override string GetQueryString() { int query = GetRawUrl().IndexOf('?'); return query < 0 ? string.Empty : GetRawUrl().Substring(query + 1); }
        public override string GetRawUrl() { return context.Request.RawUrl; }
        public override string GetHttpVerbName() { return context.Request.HttpMethod; }
        public override string GetHttpVersion() { return "HTTP/" + context.Request.ProtocolVersion; }
        public override string GetRemoteAddress() { return context.Request.RemoteEndPoint.Address.ToString(); }
        public override int GetRemotePort() { return context.Request.RemoteEndPoint.Port; }
        public override string GetLocalAddress() { return context.Request.LocalEndPoint.Address.ToString(); }
        public override int GetLocalPort() { return context.Request.LocalEndPoint.Port; }
        public override string GetServerName() { return context.Request.Url.Host; }
        public override string GetAppPath() { return HttpRuntime.AppDomainAppVirtualPath; }
        public override string GetAppPathTranslated() { return HttpRuntime.AppDomainAppPath; }
        public override string GetFilePathTranslated() { return MapPath(filePath); }

        public override string MapPath(string virtualPath)
        {
            string relative = virtualPath.Substring(Math.Min(GetAppPath().Length, virtualPath.Length)).TrimStart('/');
            return Path.Combine(GetAppPathTranslated(), relative.Replace('/', Path.DirectorySeparatorChar));
        }

        public override string GetKnownRequestHeader(int index)
        {
            return context.Request.Headers[GetKnownRequestHeaderName(index)];
        }

        public override string GetUnknownRequestHeader(string name) { return context.Request.Headers[name]; }

        public override string[][] GetUnknownRequestHeaders()
        {
            var headers = new List<string[]>();
            foreach (string name in context.Request.Headers)
                if (GetKnownRequestHeaderIndex(name) < 0)
                    headers.Add(new[] { name, context.Request.Headers[name] });
            return headers.ToArray();
        }

        // The listener frames a response of unknown length itself: with a CGI gateway System.Web doesn't frame it too.
        public override string GetServerVariable(string name) { return name == "GATEWAY_INTERFACE" ? "CGI/1.1" : null; }

        public override byte[] GetPreloadedEntityBody() { return null; }
        public override bool IsEntireEntityBodyIsPreloaded() { return false; }
        public override int ReadEntityBody(byte[] buffer, int size) { return context.Request.InputStream.Read(buffer, 0, size); }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            context.Response.StatusCode = statusCode;
            context.Response.StatusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            if (string.Equals(name, "Content-Length", StringComparison.OrdinalIgnoreCase))
                context.Response.ContentLength64 = long.Parse(value);
            else if (!string.Equals(name, "Connection", StringComparison.OrdinalIgnoreCase) && !string.Equals(name, "Keep-Alive", StringComparison.OrdinalIgnoreCase))
                context.Response.AppendHeader(name, value);
        }

        public override void SendResponseFromMemory(byte[] data, int length) { context.Response.OutputStream.Write(data, 0, length); }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var file = File.OpenRead(filename)) SendResponseFromStream(file, offset, length);
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            using (var file = new FileStream(new SafeFileHandle(handle, false), FileAccess.Read)) SendResponseFromStream(file, offset, length);
        }

        private void SendResponseFromStream(Stream stream, long offset, long length)
        {
            stream.Seek(offset, SeekOrigin.Begin);
            var buffer = new byte[32768];
            for (int read; length > 0 && (read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, length))) > 0; length -= read)
                context.Response.OutputStream.Write(buffer, 0, read);
        }

        public override void FlushResponse(bool finalFlush) { context.Response.OutputStream.Flush(); }

        public override void SetEndOfSendNotification(EndOfSendNotification callback, object extraData)
        {
            endOfSend = callback;
            endOfSendData = extraData;
        }

        public override void EndOfRequest()
        {
            context.Response.Close();
            endOfSend?.Invoke(this, endOfSendData);
        }
    }
}
