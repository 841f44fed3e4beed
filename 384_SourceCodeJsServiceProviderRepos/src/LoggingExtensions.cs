/*
 * Debug-level messages for the repository base class's connection and command steps; each
 * extension does nothing when the logger is null.
 */
using System.Diagnostics.CodeAnalysis;

using Microsoft.Extensions.Logging;

namespace SourceCode.JsServiceProvider.Repository.SqlDapper;

[ExcludeFromCodeCoverage]
internal static class LoggingExtensions
{
	public static void RetrievingConnectionString(
		this ILogger<DapperRepository> logger)
	{
		logger?.LogDebug("Retrieving connection string...");
	}

	public static void RetrievedConnectionString(
		this ILogger<DapperRepository> logger)
	{
		logger?.LogDebug("Retrieved connection string.");
	}

	public static void CreateDbConnection(
		this ILogger<DapperRepository> logger)
	{
		logger?.LogDebug("Creating DB Connection...");
	}

	/// <summary>
	/// Logs the procedure name as the structured Procedure property.
	/// </summary>
	public static void CreateCommandDefinition(
		this ILogger<DapperRepository> logger,
		string proc)
	{
		logger?.LogDebug("Creating command: {Procedure}", proc);
	}
}
