using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;

namespace SourceCode.Security.Claims.Tests
{
    /// <summary>
    /// The token service site (101_SourceCode/site) in an ASP.NET application domain of its own,
    /// which takes requests as a web server hands them to ASP.NET: its Web.config, Global.asax,
    /// modules and handlers run as they do under xsp4. The domain loads this assembly from the
    /// site's bin. It is made from a domain of its own: starting ASP.NET hosting turns the
    /// configuration of the domain that starts it to the web's, which the host server tests read.
    /// </summary>
    public sealed class Site : MarshalByRefObject
    {
        public static Site Start()
        {
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../101_SourceCode/site"));
            string assembly = typeof(Site).Assembly.Location;
            File.Copy(assembly, Path.Combine(root, "bin", Path.GetFileName(assembly)), true);
            AppDomain launcher = AppDomain.CreateDomain("Site", null, AppDomain.CurrentDomain.SetupInformation);
            return ((Site)launcher.CreateInstanceAndUnwrap(typeof(Site).Assembly.FullName, typeof(Site).FullName)).Host(root);
        }

        public Site Host(string root)
        {
            return (Site)ApplicationHost.CreateApplicationHost(typeof(Site), "/", root);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>The error's protected form, made with the site's machine key.</summary>
        public string ProtectError(string message, string detail)
        {
            return new SourceCode.Security.Claims.Sts.StsError(message, detail).GetEncryptedError();
        }

        /// <summary>The message and detail the site reads from a protected error.</summary>
        public string[] ReadError(string value)
        {
            var error = SourceCode.Security.Claims.Sts.StsError.DecryptError(value);
            return new[] { error.Message, error.Detail };
        }

        /// <summary>The status line, the headers and the body of the response.</summary>
        public string Request(string path, string query, string form = null)
        {
            var body = new StringWriter();
            var request = new Request(path, query, form, body);
            HttpRuntime.ProcessRequest(request);
            request.EndOfRequest();
            return request.Headers + "\n" + body;
        }
    }

    internal sealed class Request : SimpleWorkerRequest
    {
        private readonly string _path;
        private readonly byte[] _form;
        public readonly StringBuilder Headers = new StringBuilder();

        public Request(string path, string query, string form, TextWriter output)
            : base(path, query, output)
        {
            _path = "/" + path;
            _form = form == null ? null : Encoding.UTF8.GetBytes(form);
        }

        public override string GetUriPath() { return _path; }
        public override string GetFilePath() { return _path; }
        public override string GetPathInfo() { return ""; }
        public override string GetFilePathTranslated() { return Path.Combine(HttpRuntime.AppDomainAppPath, _path.Substring(1)); }
        public override string GetHttpVerbName() { return _form == null ? "GET" : "POST"; }
        public override byte[] GetPreloadedEntityBody() { return _form; }

        public override string GetKnownRequestHeader(int index)
        {
            if (_form != null && index == HeaderContentType)
                return "application/x-www-form-urlencoded";
            if (_form != null && index == HeaderContentLength)
                return _form.Length.ToString();
            return base.GetKnownRequestHeader(index);
        }

        public override void SendStatus(int statusCode, string statusDescription) { Headers.Append(statusCode + " " + statusDescription + "\n"); }
        public override void SendKnownResponseHeader(int index, string value) { Headers.Append(GetKnownResponseHeaderName(index) + ": " + value + "\n"); }
        public override void SendUnknownResponseHeader(string name, string value) { Headers.Append(name + ": " + value + "\n"); }
    }
}
