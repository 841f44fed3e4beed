/*
 * Exercises the configuration API end to end through the in-process host, and the repository
 * directly on a shared in-memory SQLite connection. The HTTP tests go through Requests.SendAsync
 * with a client certificate on the connection and check status codes and bodies. With Sqlite set,
 * the host builds its repositories over SQLite; otherwise the shipped repository runs and fails at
 * its SQL Server call. The last test builds several ConfigurationRepository instances over
 * contexts on one connection, so rows written by one are seen by the others. It also edits rows
 * directly through a context to set up what the repository then reads.
 */
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Data.Sqlite;
using SourceCode.Configuration.Interfaces.Dto;
using SourceCode.Configuration.Interfaces.Exceptions;
using SourceCode.Configuration.Repository;
using Xunit;

namespace SourceCode.Configuration.Api.Tests;

public class ConfigurationApiTests
{
    /// <summary>
    /// The environment route shared by the tests; each test builds its own host and database, so
    /// reusing the same id carries no data from one test to another.
    /// </summary>
    private const string Environment = "/api/v1.0/environments/6f9a3c1e-2b7d-4e5f-8a90-1c2d3e4f5a6b";
    /// <summary>
    /// A complete registration body with isActive true, which the API echoes back as status 1.
    /// </summary>
    private const string Feature = """{"featureName":"Forms","displayName":"Forms","description":"Forms runtime","isActive":true}""";

    [Fact]
    public async Task An_environment_owner_registers_a_feature_and_switches_it_off()
    {
        await using var api = new ConfigurationApi { Sqlite = true };
        var owner = Requests.EnvironmentOwner;

        // Registration answers 201; the body text is passed as the assertion message, so a failure
        // shows the server's answer.
        var registered = await api.Server.SendAsync("POST", Environment + "/features", Feature, owner);
        Assert.True(201 == registered.Status, registered.Text());
        Assert.Contains("\"status\":1", registered.Text());

        // Switching off goes through the path, with no body. Afterwards the status route reads 0,
        // and the list shows status 0 with the feature under name rather than featureName.
        Assert.Equal(200, (await api.Server.SendAsync("PUT", Environment + "/features/Forms/Status/Inactive", certificate: owner)).Status);
        var status = await api.Server.SendAsync("GET", Environment + "/features/Forms/Status", certificate: owner);
        Assert.Equal("0", status.Text());
        var features = await api.Server.SendAsync("GET", Environment + "/features", certificate: owner);
        Assert.Equal("""[{"name":"Forms","displayName":"Forms","description":"Forms runtime","status":0}]""", features.Text());

        // Another environment has features of its own.
        Assert.Equal("[]", (await api.Server.SendAsync("GET", "/api/v1.0/environments/" + Guid.NewGuid() + "/features", certificate: owner)).Text());
    }

    [Fact]
    public async Task Only_owners_pass_and_the_shipped_repository_runs_up_to_the_SQL_Server_call()
    {
        // No Sqlite here, so the host keeps its shipped repository factory.
        await using var api = new ConfigurationApi();

        // Without a certificate the request gets 401. A region owner's certificate on an
        // environment route and an environment owner's certificate on a shard route both get 403.
        Assert.Equal(401, (await api.Server.SendAsync("GET", Environment + "/features")).Status);
        Assert.Equal(403, (await api.Server.SendAsync("GET", Environment + "/features", certificate: Requests.RegionOwner)).Status);
        Assert.Equal(403, (await api.Server.SendAsync("GET", "/api/v1.0/shards/" + Guid.NewGuid(), certificate: Requests.EnvironmentOwner)).Status);

        // An environment owner passes authorization, so the request reaches the shipped
        // repository, and its failure surfaces from SendAsync as an exception rather than a status
        // code. The check searches the whole exception text, which includes inner exceptions, for
        // the SQL Server exception type.
        var error = await Assert.ThrowsAnyAsync<Exception>(() => api.Server.SendAsync("GET", Environment + "/features", certificate: Requests.EnvironmentOwner));
        Assert.Contains(typeof(Microsoft.Data.SqlClient.SqlException).FullName, error.ToString());
    }

    [Fact]
    public async Task Requests_the_controllers_refuse()
    {
        await using var api = new ConfigurationApi { Sqlite = true };
        var owner = Requests.EnvironmentOwner;
        // The first registration succeeds, so the identical one that follows is a duplicate.
        await api.Server.SendAsync("POST", Environment + "/features", Feature, owner);

        // A second registration of Forms and a body with only a featureName are both refused with
        // 400. An empty environment id also gets 400, while deleting a feature that was never
        // registered gives 404.
        Assert.Equal(400, (await api.Server.SendAsync("POST", Environment + "/features", Feature, owner)).Status);
        Assert.Equal(400, (await api.Server.SendAsync("POST", Environment + "/features", """{"featureName":"Workflow"}""", owner)).Status);
        Assert.Equal(400, (await api.Server.SendAsync("GET", "/api/v1.0/environments/" + Guid.Empty + "/features", certificate: owner)).Status);
        Assert.Equal(404, (await api.Server.SendAsync("DELETE", Environment + "/features/Workflow", certificate: owner)).Status);

        // Registers a service type so the following requests name an existing type; its generated
        // id is read from the JSON answer.
        var serviceType = await api.Server.SendAsync("POST", Environment + "/serviceTypes", """{"displayName":"Sync","endpoint":"https://sync","enabled":true,"timeoutInMinutes":5}""", owner);
        var serviceTypeId = System.Text.Json.JsonDocument.Parse(serviceType.Body).RootElement.GetProperty("id").GetString();
        // No service 7 was registered under the type, so its status update is 404; updating a type
        // under a fresh random id is 404 as well.
        Assert.Equal(404, (await api.Server.SendAsync("PUT", $"{Environment}/serviceTypes/{serviceTypeId}/services/7/status/Running", certificate: owner)).Status);
        Assert.Equal(404, (await api.Server.SendAsync("PUT", $"{Environment}/serviceTypes/{Guid.NewGuid()}", """{"displayName":"Sync","endpoint":"https://sync"}""", owner)).Status);

        // Variables are written for the environment and read per node; an unknown one is not found.
        Assert.Equal(204, (await api.Server.SendAsync("PUT", Environment + "/variables?variableToken=Url&variableValue=https%3A%2F%2Fk2&encrypt=True", certificate: owner)).Status);
        // web1 has no value of its own, so the read returns the environment-wide value, decrypted
        // and with the query's percent-encoding undone.
        Assert.Equal("""{"variableToken":"Url","variableValue":"https://k2"}""", (await api.Server.SendAsync("GET", Environment + "/variables/node/web1/Url", certificate: owner)).Text());
        Assert.Equal(404, (await api.Server.SendAsync("DELETE", Environment + "/variables?variableToken=Missing", certificate: owner)).Status);
    }

    [Fact]
    public async Task The_repository_stops_silent_services_and_keeps_variables_per_node_and_encrypted()
    {
        // Kept open for the whole test: the in-memory database lives only as long as this
        // connection, and every context below shares it.
        using var connection = new SqliteConnection("Data Source=:memory:");
        connection.Open();
        var environment = Guid.NewGuid();
        // An ephemeral provider keeps its keys in memory, so protected values can only be read
        // back within this test.
        var protector = new EphemeralDataProtectionProvider().CreateProtector("tests");
        using var repository = new ConfigurationRepository(environment, ConfigurationApi.CreateContext(connection), protector);

        // The timeout is 5 minutes, so a service silent for longer is one that polling should
        // stop.
        var type = new ServiceTypeDto(Guid.NewGuid(), "Sync", "https://sync", true, 5);
        await repository.AddServiceTypeAsync(type, default);
        var silent = await repository.RegisterServiceAsync(type.ID, new ServiceRequestDto("node1", 80), default);
        var fresh = await repository.RegisterServiceAsync(type.ID, new ServiceRequestDto("node2", 80), default);
        // Both services are announced running, so any later difference in IsRunning comes from
        // polling alone.
        await repository.AnnounceServiceAsync(type.ID, silent.ID, true, default);
        await repository.AnnounceServiceAsync(type.ID, fresh.ID, true, default);
        using (var context = ConfigurationApi.CreateContext(connection))
        {
            // Backdates one service to 6 minutes ago, past the type's 5-minute timeout, while the
            // other keeps its fresh timestamp. A separate context makes the edit.
            context.Services.Single(s => s.Id == silent.ID).LastUpdate = DateTime.UtcNow.AddMinutes(-6);
            context.SaveChanges();
        }

        // A new repository on a new context reads the backdated row from the database, instead of
        // entities the first context already tracks.
        using (var reader = new ConfigurationRepository(environment, ConfigurationApi.CreateContext(connection), protector))
        {
            // Polling stops node1's service (6 minutes is more than 5) and leaves node2's service
            // running.
            await reader.PollAsync(default);
            Assert.False((await reader.GetServiceAsync(type.ID, silent.ID, default)).IsRunning);
            Assert.True((await reader.GetServiceAsync(type.ID, fresh.ID, default)).IsRunning);
            // A service type of another environment takes no services here.
            using var other = new ConfigurationRepository(Guid.NewGuid(), ConfigurationApi.CreateContext(connection), protector);
            // The type id is the same, but a repository for another environment cannot find it, so
            // registration throws.
            await Assert.ThrowsAsync<InvalidOperationException>(() => other.RegisterServiceAsync(type.ID, new ServiceRequestDto("node3", 80), default));
        }

        // Written with encryption for the whole environment; the stored value must differ from the
        // plain text.
        await repository.UpdateVariableAsync("[Secret]", "s3cret", true, default);
        using (var context = ConfigurationApi.CreateContext(connection))
        {
            Assert.NotEqual("s3cret", context.Variables.Single().Value);
            // Adds a node1-specific row directly, beside the environment-wide one.
            context.Variables.Add(new Repository.Models.Variable { EnvironmentId = environment, NodeName = "node1", Token = "[Secret]", Value = "node1-secret" });
            context.SaveChanges();
        }

        // node2 has no row of its own and falls back to the environment-wide value, decrypted;
        // node1 gets its own row.
        Assert.Equal("s3cret", (await repository.GetVariableAsync("node2", "[Secret]", default)).Value);
        Assert.Equal("node1-secret", (await repository.GetVariableAsync("node1", "[Secret]", default)).Value);
        // Deleting an unknown token throws VariableNotFoundException, which carries that token.
        var missing = await Assert.ThrowsAsync<VariableNotFoundException>(() => repository.DeleteVariableAsync("[Missing]", default));
        Assert.Equal("[Missing]", missing.VariableToken);
    }
}
