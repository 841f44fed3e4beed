using System.Data;
using System.Data.SqlClient;
using SourceCode.Install.SQL;

namespace SourceCode.Install.Package.Actions
{
	/// <summary>
	/// Keeps in the host server database which targets ran, with the CRC of what they installed,
	/// so that a target run once per id is not run again.
	/// </summary>
	public static class ActionHelper
	{
		private const string EnsureTable =
			"IF OBJECT_ID(N'[HostServer].[InstallTargetHistory]') IS NULL " +
			"CREATE TABLE [HostServer].[InstallTargetHistory] ([TargetId] NVARCHAR(450) NOT NULL PRIMARY KEY, [Crc] NVARCHAR(50) NOT NULL, [DateImplemented] DATETIME NOT NULL); ";

		public static void UpdateDbForTarget(string connectionString, string targetId, string crc = "")
		{
			DBQuery.RunQuery(EnsureTable +
				"IF EXISTS (SELECT 1 FROM [HostServer].[InstallTargetHistory] WHERE [TargetId] = @TargetId) " +
				"UPDATE [HostServer].[InstallTargetHistory] SET [Crc] = @Crc, [DateImplemented] = GETDATE() WHERE [TargetId] = @TargetId " +
				"ELSE INSERT INTO [HostServer].[InstallTargetHistory] ([TargetId], [Crc], [DateImplemented]) VALUES (@TargetId, @Crc, GETDATE())",
				connectionString, 5, false, CommandType.Text,
				new SqlParameter("@TargetId", targetId ?? string.Empty), new SqlParameter("@Crc", crc ?? string.Empty));
		}

		/// <summary>
		/// An Always target has never run for this purpose and a Never target always has; the
		/// others have when the database holds their id.
		/// </summary>
		public static bool CheckDbIfTargetHasRun(string targetId, string connectionString, RunCondition run)
		{
			switch (run)
			{
				case RunCondition.Always:
					return false;
				case RunCondition.Never:
					return true;
				default:
					return GetCrc(targetId, connectionString) != null;
			}
		}

		public static bool CheckIfCurrentTargetMatchesCrc(string targetId, string connectionString, string crc)
		{
			return GetCrc(targetId, connectionString) == (crc ?? string.Empty);
		}

		private static string GetCrc(string targetId, string connectionString)
		{
			var rows = DBQuery.RunQuery(
				"IF OBJECT_ID(N'[HostServer].[InstallTargetHistory]') IS NOT NULL SELECT [Crc] FROM [HostServer].[InstallTargetHistory] WHERE [TargetId] = @TargetId",
				connectionString, 5, false, CommandType.Text, new SqlParameter("@TargetId", targetId ?? string.Empty));
			return rows.Empty ? null : rows.FirstResult;
		}
	}
}
