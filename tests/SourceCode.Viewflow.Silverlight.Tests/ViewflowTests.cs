/*
 * Checks pieces of the viewer without running it: how connectors are routed and their points
 * trimmed, how a line is straightened, the CRC32 checksum that decides when comments are redrawn,
 * and the generated SOAP client for the viewflow service. The service tests use a loopback
 * HttpListener that saves the raw SOAP request and answers with one fixed envelope. The client
 * reports only through its Completed events, so each test waits on a ManualResetEvent. The failure
 * test expects nothing to be listening on port 5392.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows;
using SourceCode.Viewflow.Controls;
using SourceCode.Viewflow.SLViewer;
using SourceCode.Viewflow.SLViewer.Controls;
using SourceCode.Viewflow.SLViewer.VFService;
using Xunit;

namespace SourceCode.Viewflow.Silverlight.Tests
{
    public class ViewflowTests
    {
        [Fact]
        public void DesignerLineIsRoutedWithStraightSegmentsOnly()
        {
            // As the view container draws a designer line: route, then drop the points in a run.
            var first = new ConnectorInfo { DesignerItemLeft = 0, DesignerItemTop = 0, DesignerItemSize = new Size(100, 50), Position = new Point(100, 25), Orientation = ConnectorOrientation.Right };
            // This connector lies 200 to the right of the first one's right edge and 200 lower,
            // and it faces the opposite way.
            var second = new ConnectorInfo { DesignerItemLeft = 300, DesignerItemTop = 200, DesignerItemSize = new Size(100, 50), Position = new Point(300, 225), Orientation = ConnectorOrientation.Left };

            var points = PathFinder.GetConnectionLine(first, second, false);
            // The returned list is changed in place, which is why the assertion reads the same
            // `points` variable.
            Utilities.RemoveUnessecaryPoints(points);

            // The expected route leaves at (100,25), turns at x=210, drops to y=225 and enters at
            // (300,225), so every segment is either horizontal or vertical.
            Assert.Equal(new[] { new Point(100, 25), new Point(210, 25), new Point(210, 225), new Point(300, 225) }, points);
        }

        [Fact]
        public void CorrectedLineMovesOnOneAxisPerSegment()
        {
            var points = new[] { new Point(0, 0), new Point(10, 3), new Point(12, 40) };

            // The array is corrected in place. Traced: (10,3) takes the previous y and becomes
            // (10,0), then (12,40) takes the previous x and becomes (10,40), so the segments
            // alternate horizontal and vertical.
            Utilities.CorrectLines(points);

            Assert.Equal(new[] { new Point(0, 0), new Point(10, 0), new Point(10, 40) }, points);
        }

        [Fact]
        public void CommentsChecksumChangesWithTheText()
        {
            // The comments and attachments are redrawn only when this checksum changes.
            Assert.Equal(Crc32.GetCrc32("<Comments><Comment>a</Comment></Comments>"), Crc32.GetCrc32("<Comments><Comment>a</Comment></Comments>"));
            // A one-character change in the comments XML must produce a different checksum, or the
            // change would never be redrawn.
            Assert.NotEqual(Crc32.GetCrc32("<Comments><Comment>a</Comment></Comments>"), Crc32.GetCrc32("<Comments><Comment>b</Comment></Comments>"));
            // A null string gives 0 rather than throwing.
            Assert.Equal(0, Crc32.GetCrc32(null));
        }

        [Fact]
        public void ViewerGetsTheLayoutFromTheViewflowService()
        {
            const string url = "http://127.0.0.1:5391/WSViewFlow.asmx";
            using (var listener = new HttpListener())
            {
                // The prefix must match the host and port of the client's endpoint URL, or the
                // call never reaches this listener.
                listener.Prefixes.Add("http://127.0.0.1:5391/");
                listener.Start();
                string request = null;
                // The callback runs on a pool thread. It reads the request before it writes the
                // response, so `request` is already set when the client's completion signals
                // `done`.
                listener.BeginGetContext(ar =>
                {
                    var context = listener.EndGetContext(ar);
                    using (var reader = new System.IO.StreamReader(context.Request.InputStream))
                        request = reader.ReadToEnd();
                    // The result is escaped as &lt;Layout /&gt; inside the envelope; the client
                    // hands it back as the literal string "<Layout />".
                    var body = Encoding.UTF8.GetBytes(
                        "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                        "<GetLayoutXMLResponse xmlns=\"http://tempuri.org/\"><GetLayoutXMLResult>&lt;Layout /&gt;</GetLayoutXMLResult></GetLayoutXMLResponse>" +
                        "</soap:Body></soap:Envelope>");
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    // Closing the response ends the reply; without it, the client would wait until
                    // the timeout.
                    context.Response.Close();
                }, null);

                var client = new WSViewFlowSoapClient(new BasicHttpBinding(), new EndpointAddress(url));
                GetLayoutXMLCompletedEventArgs result = null;
                var done = new ManualResetEvent(false);
                client.GetLayoutXMLCompleted += (sender, e) => { result = e; done.Set(); };

                // The arguments are serialized as procInstID and viewType elements, which the last
                // two assertions look for in the saved request.
                client.GetLayoutXMLAsync(42, "ProcessView", "localhost");

                // WaitOne returns false on timeout, so a hung call fails here instead of at a null
                // `result`.
                Assert.True(done.WaitOne(TimeSpan.FromSeconds(20)));
                Assert.Equal("<Layout />", result.Result);
                Assert.Contains("<procInstID>42</procInstID>", request);
                Assert.Contains("<viewType>ProcessView</viewType>", request);
            }
        }

        [Fact]
        public void FailedServiceCallThrowsWhereTheResultIsRead()
        {
            // With no listener on this port, the call fails at connect, and the failure arrives
            // through the Completed event, not as a thrown exception.
            var client = new WSViewFlowSoapClient(new BasicHttpBinding(), new EndpointAddress("http://127.0.0.1:5392/WSViewFlow.asmx"));
            GetDefaultViewTypeCompletedEventArgs result = null;
            var done = new ManualResetEvent(false);
            client.GetDefaultViewTypeCompleted += (sender, e) => { result = e; done.Set(); };

            client.GetDefaultViewTypeAsync(42, "localhost");

            Assert.True(done.WaitOne(TimeSpan.FromSeconds(20)));
            Assert.NotNull(result.Error);
            // Reading Result on a completed call that has an Error set rethrows that error, so
            // callers must check Error first.
            Assert.ThrowsAny<Exception>(() => result.Result);
        }
    }
}
