/*
 * Base class for the SQL repositories. It supplies connections, either from an injected factory or
 * as SQL Server connections built from a connection string fetched once from a configuration
 * client. It builds stored-procedure commands and runs Dapper calls through a Polly retry policy.
 * Subclasses create a connection, build a command, then pass both with RetryPolicy to a Retry*
 * wrapper.
 */
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

using Dapper;

using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Polly;
using SourceCode.Configuration.Client.Interfaces;

namespace SourceCode.JsServiceProvider.Repository.SqlDapper;

public abstract class DapperRepository
{
	/// <summary>
	/// Name of the configuration variable read to obtain the connection string.
	/// </summary>
	public const string HostServerConnection = "[HOSTSERVERCONNECTIONSTRING]";
	/// <summary>
	/// Cached after the first successful lookup; a null or whitespace value makes the next call
	/// fetch again.
	/// </summary>
	private string _connectionString;
	/// <summary>
	/// When set, CreateDbConnection uses it and never consults configuration.
	/// </summary>
	private readonly Func<IDbConnection> _createDbConnection;
	private readonly AsyncLazy<IConfigurationClient> _configClient;

	/// <summary>
	/// The logger used for producing developer diagnostic information.
	/// </summary>
	protected readonly ILogger<DapperRepository> Logger;

	private const int RetryCount = 3;
	private IAsyncPolicy _retryPolicy;

	/// <summary>
	/// Awaits the lazy configuration client, which starts its factory on first await, then reads
	/// HostServerConnection with no cancellation. A missing variable or null value throws
	/// ArgumentException; otherwise the value is cached and reused.
	/// </summary>
	protected internal async Task<string> GetConnectionString()
	{
		if (string.IsNullOrWhiteSpace(_connectionString))
		{
			Logger.RetrievingConnectionString();
			var connection = await (await ConfigClient).GetVariableAsync(HostServerConnection, default).ConfigureAwait(false);
			_connectionString = connection?.VariableValue ?? throw new ArgumentException(nameof(_connectionString));
			Logger.RetrievedConnectionString();
		}

		return _connectionString;
	}

	protected internal DapperRepository(
		AsyncLazy<IConfigurationClient> configClient,
		ILogger<DapperRepository> logger)
	{
		this.ConfigClient = configClient ?? throw new ArgumentNullException(nameof(configClient));
		this.Logger = logger ?? throw new ArgumentNullException(nameof(logger));
	}

	/// <summary>
	/// The configClient function is invoked once here and its result is kept in _configClient.
	/// </summary>
	protected internal DapperRepository(
		Func<IDbConnection> createDbConnection,
		Func<AsyncLazy<IConfigurationClient>> configClient,
		ILogger<DapperRepository> logger)
	{
		if (configClient == null)
		{
			throw new ArgumentNullException(nameof(configClient));
		}

		this._createDbConnection = createDbConnection ?? throw new ArgumentNullException(nameof(createDbConnection));
		this.Logger = logger ?? throw new ArgumentNullException(nameof(logger));
		this._configClient = configClient();
	}

	/// <summary>
	/// Virtual so a subclass can replace how connections are made; the SqlConnection is returned
	/// unopened and callers dispose it.
	/// </summary>
	protected virtual async Task<IDbConnection> CreateDbConnection()
	{
		Logger.CreateDbConnection();
		if (_createDbConnection != null)
		{
			return _createDbConnection();
		}

		var connectionString = await GetConnectionString().ConfigureAwait(false);

		return new SqlConnection(connectionString);
	}

	protected AsyncLazy<IConfigurationClient> ConfigClient { get; }

	#region Helper Methods

	/// <summary>
	/// Returns defaultValue only when value is null and defaultValue has non-whitespace text:
	/// (null, "n/a") gives "n/a", (null, " ") gives "", and (5, "n/a") gives "5".
	/// </summary>
	protected internal string EmptyStringIfNull(object value, string defaultValue = "")
	{
		if (value == null && !string.IsNullOrWhiteSpace(defaultValue))
		{
			return defaultValue;
		}

		return value != null ? value.ToString() : string.Empty;
	}

	/// <summary>
	/// Same rule as EmptyStringIfNull for a reader column, where DBNull also counts as missing;
	/// with an empty default a DBNull column becomes "" through Convert.ToString.
	/// </summary>
	protected internal string EmptyIfNull(IDataReader reader, string columnName, string defaultValue = "")
	{
		if ((reader[columnName] == null || reader[columnName] == DBNull.Value)
			&& !string.IsNullOrWhiteSpace(defaultValue))
		{
			return defaultValue;
		}

		return reader[columnName] != null ? Convert.ToString(reader[columnName]) : string.Empty;
	}

	#endregion

	#region Dapper

	/// <summary>
	/// Every command is a stored procedure named by sqlProc; a null, empty or whitespace name
	/// throws before anything is logged.
	/// </summary>
	protected internal CommandDefinition CreateCommandDefinition(
		string sqlProc,
		object parameters = null,
		CancellationToken cancellationToken = default)
	{
		if (string.IsNullOrWhiteSpace(sqlProc))
		{ throw new ArgumentNullException(nameof(sqlProc)); }
		Logger.CreateCommandDefinition(sqlProc);

		return cancellationToken == CancellationToken.None
			? new CommandDefinition(sqlProc, parameters, commandType: CommandType.StoredProcedure)
			: new CommandDefinition(sqlProc, parameters, commandType: CommandType.StoredProcedure, cancellationToken: cancellationToken);
	}

	#endregion

	#region ADO: RetryPolicy

	/// <summary>
	/// Never yields null: an unset or null-assigned policy falls back to DefaultPolicy.
	/// </summary>
	internal IAsyncPolicy RetryPolicy
	{
		get => _retryPolicy ?? DefaultPolicy;
		set => _retryPolicy = value ?? DefaultPolicy;
	}

	internal static IAsyncPolicy NoRetryPolicy => Policy.NoOpAsync();

	[ExcludeFromCodeCoverage]
	internal static bool IsRetryableSqlError(SqlException sqlException)
	{
		if (sqlException?.Errors == null)
		{
			return false;
		}

		for (int i = 0; i < sqlException.Errors.Count; i++)
		{
			var error = sqlException.Errors[i];
			if (error != null && IsRetryableSqlError(error.Number))
			{
				return true;
			}
		}
		return false;
	}

	// See https://github.com/dotnet/efcore/blob/main/src/EFCore.SqlServer/Storage/Internal/SqlServerTransientExceptionDetector.cs#LL20-L82C6
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static bool IsRetryableSqlError(int sqlException)
	{
		// Numbers listed here count as retryable; any other number is not retried.
		switch (sqlException)
		{
			case 20:
			case 64:
			case 121:
			case 233:
			case 1205:
			case 10053:
			case 10054:
			case 10060:
			case 10928:
			case 10929:
			case 18401:
			case 40143:
			case 40197:
			case 40501:
			case 40540:
			case 40545:
			case 40549:
			case 40550:
			case 40613:
			case 40627:
			case 41301:
			case 41302:
			case 41305:
			case 41325:
			case 41839:
			case 49918:
			case 49919:
			case 49920:
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// Each wrapper runs one Dapper call inside the given policy, so a handled failure reruns the
	/// same command on the same connection.
	/// </summary>
	protected internal Task RetryExecuteAsync(IAsyncPolicy asyncPolicy, IDbConnection connection, CommandDefinition command)
		=> asyncPolicy.ExecuteAsync(() => SqlMapper.ExecuteAsync(connection, command));

	protected internal Task<IEnumerable<T>> RetryQueryAsync<T>(IAsyncPolicy asyncPolicy, IDbConnection connection, CommandDefinition command)
		=> asyncPolicy.ExecuteAsync(() => SqlMapper.QueryAsync<T>(connection, command));

	protected internal Task<T> RetrySingleAsync<T>(IAsyncPolicy asyncPolicy, IDbConnection connection, CommandDefinition command)
		=> asyncPolicy.ExecuteAsync(() => SqlMapper.QuerySingleOrDefaultAsync<T>(connection, command));

	protected internal Task RetryScalarAsync(IAsyncPolicy asyncPolicy, IDbConnection connection, CommandDefinition command)
		=> asyncPolicy.ExecuteAsync(() => SqlMapper.ExecuteScalarAsync(connection, command));

	protected internal Task<T> RetryScalarAsync<T>(IAsyncPolicy asyncPolicy, IDbConnection connection, CommandDefinition command)
		=> asyncPolicy.ExecuteAsync(() => SqlMapper.ExecuteScalarAsync<T>(connection, command));

	/// <summary>
	/// Only executing the command and obtaining the reader is retried; failures during the caller's
	/// later reads are not.
	/// </summary>
	protected internal Task<IDataReader> RetryReaderAsync(IAsyncPolicy asyncPolicy, IDbConnection connection, CommandDefinition command, CommandBehavior commandBehavior)
		=> asyncPolicy.ExecuteAsync(() => SqlMapper.ExecuteReaderAsync(connection, command, commandBehavior));

	private static readonly TimeSpan s_minDelay = TimeSpan.FromMilliseconds(50);
	private static readonly TimeSpan s_maxDelay = TimeSpan.FromMilliseconds(1500);

	/// <summary>
	/// Static initializers run in textual order, so this must stay below s_minDelay and s_maxDelay
	/// or it would see zero delays. It retries retryable SqlExceptions and any TimeoutException,
	/// waiting on the sequence the DecorrelatedJitter helper builds from those bounds and
	/// RetryCount.
	/// </summary>
	internal static readonly IAsyncPolicy DefaultPolicy =
		Policy
			.Handle<SqlException>(IsRetryableSqlError)
			.Or<TimeoutException>()
			.WaitAndRetryAsync(
				Clay.WaitAndRetry.Backoff.DecorrelatedJitter(s_minDelay, s_maxDelay, RetryCount));

	#endregion
}
