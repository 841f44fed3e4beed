/*
 * The Fetcher script GETs the url property with XMLHttpRequest. It posts "status responseText"
 * when the request loads, or "name: message" when it fails. The tests then read that one string
 * from the result. They show that loopback requests go out only when SecureScript is true, and
 * that an XHRTimeout cancels an answer that comes too late. They also show that a body cut short
 * ends in the script's error handler.
 */
using Xunit;

namespace SourceCode.JsServiceProvider.Tests;

public class ScriptRequestTests
{
    /// <summary>
    /// The promise resolves on both load and error, so postResult always runs and the outcome shows
    /// in the body text instead of as a failed execution.
    /// </summary>
    private const string Fetcher = """
        metadata = { systemName: "fetcher" };
        ondescribe = async function () {
            postSchema({ objects: { page: { properties: { url: { type: "string" }, body: { type: "string" } },
                methods: { get: { type: "read", inputs: ["url"], outputs: ["body"] } } } } });
        };
        onexecute = async function (objectName, methodName, properties) {
            const body = await new Promise(resolve => {
                const xhr = new XMLHttpRequest();
                xhr.onload = () => resolve(xhr.status + " " + xhr.responseText);
                xhr.onerror = error => resolve(error.name + ": " + error.message);
                xhr.open("GET", properties.url);
                xhr.send();
            });
            postResult({ body: body });
        };
        """;

    [Fact]
    public async Task A_script_reaches_a_local_server_only_where_scripts_are_secured()
    {
        using var server = new LocalHttpServer(_ => (200, "hello from the page"));
        var layout = """{"properties":["url"]}""";
        // The values array holds only the url, matching the single "url" entry in the layout.
        var url = $"[\"http://127.0.0.1:{server.Port}/page\"]";

        await using (var secured = new HostFactory { Scripts = new InMemoryScripts() })
        {
            secured.Settings["ScriptSettings:SecureScript"] = "true";
            var scriptId = (await secured.UploadAsync("fetcher", Fetcher)).Body;
            await secured.DescribeAsync(scriptId);

            var result = await secured.ExecuteAsync(scriptId, "page", "get", layout, url);

            // The secured host reaches the local server and sees its status and text.
            Assert.Contains("[[\"200 hello from the page\"]]", result.Body);
        }

        await using (var open = new HostFactory { Scripts = new InMemoryScripts() })
        {
            var scriptId = (await open.UploadAsync("fetcher", Fetcher)).Body;
            await open.DescribeAsync(scriptId);

            var result = await open.ExecuteAsync(scriptId, "page", "get", layout, url);

            Assert.Contains("NetworkError", result.Body);
        }

        Assert.Single(server.Requests);
    }

    /// <summary>
    /// A request still unanswered when the configured XHR timeout ends is cancelled: the script sees an error, not the
    /// late answer.
    /// </summary>
    [Fact]
    public async Task A_request_past_the_xhr_timeout_ends_in_an_error()
    {
        // The handler sleeps 3 seconds, far past the 500 ms XHR timeout, and blocks the server
        // loop while it does.
        using var server = new LocalHttpServer(_ => { Thread.Sleep(3000); return (200, "late"); });
        await using var host = new HostFactory { Scripts = new InMemoryScripts() };
        host.Settings["ScriptSettings:SecureScript"] = "true";
        host.Settings["ScriptSettings:XHRTimeout"] = "500";
        var scriptId = (await host.UploadAsync("fetcher", Fetcher)).Body;
        await host.DescribeAsync(scriptId);

        var result = await host.ExecuteAsync(scriptId, "page", "get", """{"properties":["url"]}""", $"[\"http://127.0.0.1:{server.Port}/page\"]");

        // "Error: " is the onerror branch, with error.name "Error", so the late "late" body never
        // reaches the script.
        Assert.Contains("[[\"Error: ", result.Body);
    }

    /// <summary>
    /// A connection that closes before the whole text body has arrived ends the request in an error the script sees.
    /// </summary>
    [Fact]
    public async Task A_body_cut_short_ends_in_an_error()
    {
        // A raw TCP server that reads request lines up to the blank line, sends headers promising
        // 100 bytes, writes only the 4 bytes "half", and then closes the connection when the
        // client is disposed.
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        _ = Task.Run(async () =>
        {
            using var client = await listener.AcceptTcpClientAsync();
            var stream = client.GetStream();
            using var reader = new StreamReader(stream, leaveOpen: true);
            while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }
            await stream.WriteAsync("HTTP/1.1 200 OK\r\nContent-Length: 100\r\n\r\nhalf"u8.ToArray());
        });
        await using var host = new HostFactory { Scripts = new InMemoryScripts() };
        host.Settings["ScriptSettings:SecureScript"] = "true";
        var scriptId = (await host.UploadAsync("fetcher", Fetcher)).Body;
        await host.DescribeAsync(scriptId);

        // WaitAsync bounds the test at 30 seconds in case the cut-short request never ends.
        var result = await host.ExecuteAsync(scriptId, "page", "get", """{"properties":["url"]}""", $"[\"http://127.0.0.1:{((System.Net.IPEndPoint)listener.LocalEndpoint).Port}/page\"]")
            .WaitAsync(TimeSpan.FromSeconds(30));
        listener.Stop();

        Assert.Contains("[[\"Error: ", result.Body);
    }
}
