/*
 * Writes script log entries to the database through stored procedures, either as a batch sent as
 * one table-valued parameter or as a single entry; each call opens its own connection and runs
 * under RetryPolicy.
 */
using System.Data;

using Dapper;
using Microsoft.Extensions.Logging;
using SourceCode.Configuration.Client.Interfaces;
using SourceCode.JsServiceProvider.Domain;

namespace SourceCode.JsServiceProvider.Repository.SqlDapper;

public sealed class DatabaseLoggerRepository : DapperRepository, IDatabaseLoggerRepository
{
	public DatabaseLoggerRepository(AsyncLazy<IConfigurationClient> configClient, ILogger<DatabaseLoggerRepository> logger) : base(configClient, logger) { }
	internal DatabaseLoggerRepository(Func<IDbConnection> createDbConnection, Func<AsyncLazy<IConfigurationClient>> configClient, ILogger<DatabaseLoggerRepository> logger) : base(createDbConnection, configClient, logger) { }


	/// <summary>
	/// Rows are added by position, so the property order here must match GetDataTable's columns. An
	/// empty sequence still makes one call with an empty table.
	/// </summary>
	public async Task WriteLogsAsync(IEnumerable<ScriptLog> messages, CancellationToken ct = default)
	{
		var table = GetDataTable();
		foreach (var log in messages)
		{
			table.Rows.Add(log.EnvironmentId, log.ScriptId, log.CorrelationId, log.LogLevel, log.Message, log.TimeStamp);
		}

		var parameters = new DynamicParameters();
		parameters.Add("@ScriptLogs", table.AsTableValuedParameter("[JsServiceProvider].[ScriptLog_Temp]"));

		using var conn = await CreateDbConnection().ConfigureAwait(false);
		var command = CreateCommandDefinition("[JsServiceProvider].[AddScriptLogs]", parameters, ct);
		await RetryScalarAsync(RetryPolicy, conn, command);
	}

	/// <summary>
	/// The anonymous object's property names become the procedure's parameter names.
	/// </summary>
	public async Task WriteLogAsync(ScriptLog message, CancellationToken ct = default)
	{
		using var conn = await CreateDbConnection().ConfigureAwait(false);
		var command = CreateCommandDefinition(
			"[JsServiceProvider].[AddScriptLog]",
			new
			{
				message.EnvironmentId,
				message.ScriptId,
				message.CorrelationId,
				message.LogLevel,
				message.Message,
				message.TimeStamp
			}, ct);

		await RetryScalarAsync(RetryPolicy, conn, command);
	}

	/// <summary>
	/// These columns and types form the rows sent as [JsServiceProvider].[ScriptLog_Temp];
	/// reordering them breaks the positional Rows.Add calls.
	/// </summary>
	private DataTable GetDataTable()
		=> new()
		{
			Columns =
			{
				{ "EnvironmentId", typeof(Guid) },
				{ "ScriptId", typeof(Guid) },
				{ "CorrelationId", typeof(Guid) },
				{ "LogLevel", typeof(string) },
				{ "Message", typeof(string) },
				{ "TimeStamp", typeof(DateTime) }
			}
		};
}
