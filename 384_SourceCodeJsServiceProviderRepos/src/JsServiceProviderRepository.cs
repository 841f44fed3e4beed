/*
 * Reads and writes scripts and their schemas through stored procedures in the JsServiceProvider
 * schema. Every method opens its own connection, builds a command with CreateCommandDefinition and
 * runs it under RetryPolicy. Reader-based methods then map rows by column name, with MapScript
 * shared by GetScript and GetScripts. Missing rows give null, empty or default results rather than
 * errors, and AddScript turns one SQL error number into a JsSPRepositoryException.
 */
using System.Data;

using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using SourceCode.Configuration.Client.Interfaces;
using SourceCode.JsServiceProvider.Domain;
using SourceCode.JsServiceProvider.Repository.SqlDapper.Exceptions;
using SourceCode.JsServiceProvider.Repository.SqlDapper.Extensions;

namespace SourceCode.JsServiceProvider.Repository.SqlDapper;

public sealed class JsServiceProviderRepository : DapperRepository, IJsServiceProviderRepository
{
	public JsServiceProviderRepository(AsyncLazy<IConfigurationClient> configClient, ILogger<JsServiceProviderRepository> logger) : base(configClient, logger) { }

	/// <summary>
	/// The typed logger is created from loggerFactory; a null factory reaches the base constructor
	/// as a null logger, which throws there.
	/// </summary>
	internal JsServiceProviderRepository(
		Func<IDbConnection> createDbConnection,
		Func<AsyncLazy<IConfigurationClient>> createClient,
		ILoggerFactory loggerFactory) : base(createDbConnection, createClient, loggerFactory?.CreateLogger<JsServiceProviderRepository>())
	{
		if (loggerFactory == null)
		{
			throw new ArgumentNullException(nameof(loggerFactory));
		}
	}

	/// <summary>
	/// Only the first row is mapped; no row gives null.
	/// </summary>
	public async Task<Script> GetScript(Guid id, CancellationToken cancellationToken)
	{
		using var conn = await CreateDbConnection().ConfigureAwait(false);
		var command = CreateCommandDefinition("[JsServiceProvider].[GetScript]", new { id }, cancellationToken);
		using var reader = await RetryReaderAsync(RetryPolicy, conn, command, CommandBehavior.Default).ConfigureAwait(false);
		if (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
		{
			return await MapScript(reader, cancellationToken).ConfigureAwait(false);
		}

		return null;
	}

	/// <summary>
	/// Maps every returned row in order; no rows gives an empty list, never null.
	/// </summary>
	public async Task<IEnumerable<Script>> GetScripts(CancellationToken cancellationToken)
	{
		using var conn = await CreateDbConnection().ConfigureAwait(false);
		var command = CreateCommandDefinition("[JsServiceProvider].[GetScripts]", new { }, cancellationToken);
		using var reader = await RetryReaderAsync(RetryPolicy, conn, command, CommandBehavior.Default).ConfigureAwait(false);
		var scripts = new List<Script>();
		Script script;

		while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
		{
			script = await MapScript(reader, cancellationToken).ConfigureAwait(false);
			scripts.Add(script);
		}

		return scripts;
	}

	/// <summary>
	/// Returns the Id column of the last row read, or Guid.Empty when the procedure returns no
	/// rows.
	/// </summary>
	public async Task<Guid> AddScript(Script script, CancellationToken cancellationToken)
	{
		using var conn = await CreateDbConnection().ConfigureAwait(false);

		var command = CreateCommandDefinition(
			"[JsServiceProvider].[AddScript]",
			new
			{
				script.EnvironmentId,
				script.Name,
				script.JScript,
				script.Serialized,
				script.SerializedVersion
			}, cancellationToken);

		using var reader = await RetryReaderAsync(RetryPolicy, conn, command, CommandBehavior.Default).ConfigureAwait(false);
		// The try covers only reading the result set: a SqlException raised there with number 2601
		// becomes a ScriptAlreadyExists exception, and any other is rethrown unchanged.
		try
		{
			Guid result = default;

			while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
			{
				result = await reader.GetFieldValueAsync<Guid>("Id", cancellationToken).ConfigureAwait(false);
			}

			return result;
		}
		catch (SqlException sqlException)
		{
			if (sqlException.Number == 2601)
			{
				ThrowScriptAlreadyExists(script);
			}
			throw;
		}
	}

	/// <summary>
	/// Reads only the first row: ScriptId becomes the first item and ExistingScriptId the second,
	/// null when that column is DBNull. With no row the result is (Guid.Empty, null).
	/// </summary>
	public async Task<(Guid, Guid?)> UpsertScript(Script script, CancellationToken cancellationToken)
	{
		using var conn = await CreateDbConnection().ConfigureAwait(false);

		var command = CreateCommandDefinition(
			"[JsServiceProvider].[UpsertScript]",
			new
			{
				script.EnvironmentId,
				script.Name,
				script.JScript,
				script.Serialized,
				script.SerializedVersion
			}, cancellationToken);

		using var reader = await RetryReaderAsync(RetryPolicy, conn, command, CommandBehavior.Default).ConfigureAwait(false);

		Guid insertedScriptId = Guid.Empty;
		Guid? existingScriptId = null;
		if (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
		{
			insertedScriptId = await reader.GetFieldValueAsync<Guid>("ScriptId", cancellationToken).ConfigureAwait(false);
			if (!await reader.IsDbNullAsync("ExistingScriptId", cancellationToken).ConfigureAwait(false))
			{
				existingScriptId = await reader.GetFieldValueAsync<Guid?>("ExistingScriptId", cancellationToken).ConfigureAwait(false);
			}
		}

		return (insertedScriptId, existingScriptId);
	}

	/// <summary>
	/// Runs UpsertSchema without reading any result; the id and schema names become the parameter
	/// names.
	/// </summary>
	public async Task SetSchema(Guid id, string schema, CancellationToken cancellationToken)
	{
		using var conn = await CreateDbConnection().ConfigureAwait(false);
		var command = CreateCommandDefinition("[JsServiceProvider].[UpsertSchema]", new { id, schema }, cancellationToken);
		await RetryExecuteAsync(RetryPolicy, conn, command).ConfigureAwait(false);
	}

	/// <summary>
	/// Returns the Schema column of the first row, or null when there is none.
	/// </summary>
	public async Task<string> GetSchema(Guid id, CancellationToken cancellationToken)
	{
		using var conn = await CreateDbConnection().ConfigureAwait(false);
		var command = CreateCommandDefinition("[JsServiceProvider].[GetSchema]", new { id }, cancellationToken);
		using var reader = await RetryReaderAsync(RetryPolicy, conn, command, CommandBehavior.Default).ConfigureAwait(false);
		string result = null;
		if (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
		{
			result = await reader.GetFieldValueAsync<string>("Schema", cancellationToken).ConfigureAwait(false);
		}
		return result;
	}

	/// <summary>
	/// Returns the first column of the first row as a Guid.
	/// </summary>
	public async Task<Guid> DeleteScriptByName(Guid environmentId, string name, CancellationToken cancellationToken)
	{
		using var conn = await CreateDbConnection().ConfigureAwait(false);
		var command = CreateCommandDefinition("[JsServiceProvider].[DeleteScriptByName]", new { environmentId, name }, cancellationToken);
		var deletedScriptId = await RetryScalarAsync<Guid>(RetryPolicy, conn, command).ConfigureAwait(false);
		return deletedScriptId;
	}

	/// <summary>
	/// Reads columns by name from the current row; JScript comes from the Script column. Serialized
	/// becomes null and SerializedVersion Guid.Empty when their columns are DBNull, and those null
	/// checks take no cancellation token.
	/// </summary>
	private static async Task<Script> MapScript(IDataReader reader, CancellationToken cancellationToken)
	{
		return new()
		{
			EnvironmentId = await reader.GetFieldValueAsync<Guid>("EnvironmentId", cancellationToken).ConfigureAwait(false),
			Id = await reader.GetFieldValueAsync<Guid>("Id", cancellationToken).ConfigureAwait(false),
			JScript = await reader.GetFieldValueAsync<string>("Script", cancellationToken).ConfigureAwait(false),
			Name = await reader.GetFieldValueAsync<string>("Name", cancellationToken).ConfigureAwait(false),
			Serialized = await reader.IsDbNullAsync("Serialized", default).ConfigureAwait(false) ? null : await reader.GetFieldValueAsync<byte[]>("Serialized", cancellationToken).ConfigureAwait(false),
			SerializedVersion = await reader.IsDbNullAsync("SerializedVersion", default).ConfigureAwait(false) ? default : await reader.GetFieldValueAsync<Guid>("SerializedVersion", cancellationToken).ConfigureAwait(false)
		};
	}

	/// <summary>
	/// Always throws; the message names the script and its environment id.
	/// </summary>
	private static void ThrowScriptAlreadyExists(Script script)
		=> throw new JsSPRepositoryException(
			JsSPRepositoryException.JsSPExceptionTypes.ScriptAlreadyExists,
			$"Unable to add script '{script.Name}' from environment '{script.EnvironmentId}'." +
			$" There is already a script with this name.");
}
