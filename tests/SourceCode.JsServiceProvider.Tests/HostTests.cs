/*
 * Drives the hosted JavaScript service provider through HostFactory in the order the host
 * requires. A script is uploaded, and a 201 returns its new id in the body. The id is then
 * described, which makes the script post its schema, and only then executed, which returns a
 * multipart/mixed result. Hosts given InMemoryScripts run without a database. A host left with its
 * default repository reaches SQL Server and fails there, since nothing answers. The tests also
 * cover client certificates, bad uploads, a missing postResult and the execution timeout.
 */
using Xunit;

namespace SourceCode.JsServiceProvider.Tests;

public class HostTests
{
    /// <summary>
    /// One object, calc, with an execute method add that reads a and b and returns sum and text;
    /// text is the script's btoa of the object and method names joined by a dot, and
    /// console.info("adding") is the line QueueLoggingTests looks for in the queue.
    /// </summary>
    internal const string Calculator = """
        metadata = { systemName: "calculator", displayName: "Calculator" };
        ondescribe = async function (configuration) {
            postSchema({ objects: { calc: {
                properties: { a: { type: "number" }, b: { type: "number" }, sum: { type: "number" }, text: { type: "string" } },
                methods: { add: { type: "execute", inputs: ["a", "b"], outputs: ["sum", "text"] } } } } });
        };
        onexecute = async function (objectName, methodName, properties, parameters, configuration, schema) {
            console.info("adding");
            postResult({ sum: properties.a + properties.b, text: btoa(objectName + "." + methodName) });
        };
        """;

    [Fact]
    public async Task A_request_uploads_describes_and_executes_a_script_through_ClearScript()
    {
        // InMemoryScripts stands in for the SQL Server repository, so upload and describe succeed
        // with no database.
        await using var host = new HostFactory { Scripts = new InMemoryScripts() };

        var upload = await host.UploadAsync("calculator", Calculator);
        Assert.True(201 == upload.Status, upload.Body);
        // On 201 the body is the script id, which every later call names.
        var scriptId = upload.Body;

        var schema = await host.DescribeAsync(scriptId);
        Assert.True(200 == schema.Status, schema.Body);
        Assert.Contains("\"systemName\":\"calc\"", schema.Body);

        // The layout names the properties in order and the values array fills them, so a=2 and b=3
        // and the expected sum is 5.
        var result = await host.ExecuteAsync(scriptId, "calc", "add", """{"properties":["a","b"]}""", "[2,3]");
        Assert.True(200 == result.Status, result.Body);
        Assert.StartsWith("multipart/mixed", result.ContentType);
        Assert.Contains("[\"sum\",\"text\"]", result.Body);
        // One result row: sum 5, then the btoa text the script builds from "calc" and "add".
        Assert.Contains("[[5,\"Y2FsYy5hZGQ=\"]]", result.Body);
    }

    [Fact]
    public async Task The_repository_stores_an_uploaded_script_up_to_the_SQL_Server_call()
    {
        // No Scripts is set, so the upload reaches the SQL Server repository, finds no server and
        // comes back as 500 with the SqlException text in the body.
        await using var host = new HostFactory();

        var upload = await host.UploadAsync("calculator", Calculator);

        Assert.Equal(500, upload.Status);
        Assert.Contains("SqlException", upload.Body);
    }

    [Fact]
    public void Deploydb_runs_the_schema_scripts_up_to_the_SQL_Server_call()
    {
        // Nothing listens on port 1 and the connect timeout is 2 seconds, so the deploydb run
        // fails fast; the test expects exit code 2 when that happens.
        var exitCode = Host.Program.Main(["deploydb", "Server=127.0.0.1,1;Database=JsServiceProvider;Integrated Security=true;TrustServerCertificate=true;Connect Timeout=2"]);

        Assert.Equal(2, exitCode);
    }

    [Fact]
    public async Task Requests_without_an_allowed_client_certificate_are_refused()
    {
        await using var host = new HostFactory { Scripts = new InMemoryScripts() };

        // No certificate and a certificate with another subject are both refused with 401; only
        // HostFactory.OwnerCertificate gets 200.
        Assert.Equal(401, (await host.SendAsync("GET", $"/api/v1/environments/{HostFactory.Environment}/scripts")).Status);
        Assert.Equal(401, (await host.UploadAsync("calculator", Calculator, HostFactory.CreateCertificate("CN=Someone Else"))).Status);
        Assert.Equal(200, (await host.SendAsync("GET", $"/api/v1/environments/{HostFactory.Environment}/scripts", null, HostFactory.OwnerCertificate)).Status);
    }

    [Fact]
    public async Task Uploads_that_are_empty_or_do_not_compile_are_refused()
    {
        await using var host = new HostFactory { Scripts = new InMemoryScripts() };

        // An empty upload is refused with 400 before compiling; a syntax error is caught at upload
        // time, so a broken script never gets an id.
        var empty = await host.UploadAsync("empty", "");
        Assert.Equal(400, empty.Status);
        Assert.Contains("You must upload a file.", empty.Body);

        var broken = await host.UploadAsync("broken", "onexecute = function (");
        Assert.Equal(500, broken.Status);
        Assert.Contains("Script compilation failed", broken.Body);
    }

    [Fact]
    public async Task A_script_must_be_described_before_it_runs_post_its_result_and_finish_in_time()
    {
        await using var host = new HostFactory { Scripts = new InMemoryScripts() };
        // The 500 ms limit bounds each execution, so the spin method's endless loop is cut off at
        // 500 ms.
        host.Settings["ScriptSettings:Timeout"] = "500";
        var scriptId = (await host.UploadAsync("rules", """
            metadata = { systemName: "rules" };
            ondescribe = function () {
                postSchema({ objects: { o: { properties: { p: { type: "string" } },
                    methods: { silent: { type: "read", outputs: ["p"] }, spin: { type: "read", outputs: ["p"] } } } } });
            };
            onexecute = function (objectName, methodName) { if (methodName === "spin") { while (true) { } } };
            """)).Body;

        // Executing before describe fails with the message; only the body is checked here, not the
        // status.
        var early = await host.ExecuteAsync(scriptId, "o", "silent", "{}", "[]");
        Assert.Contains("Describe must be called before execute.", early.Body);

        Assert.Equal(200, (await host.DescribeAsync(scriptId)).Status);

        // silent's onexecute returns without calling postResult, which the host turns into a 500.
        var silent = await host.ExecuteAsync(scriptId, "o", "silent", "{}", "[]");
        Assert.Equal(500, silent.Status);
        Assert.Contains("Result has not been posted using the postResult() function.", silent.Body);

        var spin = await host.ExecuteAsync(scriptId, "o", "spin", "{}", "[]");
        Assert.Equal(500, spin.Status);
        Assert.Contains("Script execution timed out after 500 milliseconds.", spin.Body);
    }
}
