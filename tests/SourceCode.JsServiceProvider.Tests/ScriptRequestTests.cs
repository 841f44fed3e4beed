using Xunit;

namespace SourceCode.JsServiceProvider.Tests;

public class ScriptRequestTests
{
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
        var url = $"[\"http://127.0.0.1:{server.Port}/page\"]";

        await using (var secured = new HostFactory { Scripts = new InMemoryScripts() })
        {
            secured.Settings["ScriptSettings:SecureScript"] = "true";
            var scriptId = (await secured.UploadAsync("fetcher", Fetcher)).Body;
            await secured.DescribeAsync(scriptId);

            var result = await secured.ExecuteAsync(scriptId, "page", "get", layout, url);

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
}
