/*
 * Writes one name/value pair into the HostServerSetting table, updating the row with that name or
 * inserting one if none exists. Inputs come from InputTokens, loaded by Populate. An invalid
 * connection string skips the write with a warning, and any database failure is logged and
 * returned as false.
 */
namespace SourceCode.Install.Package.Actions.Database
{
    using System;
    using SourceCode.Install.Logging;
    using SourceCode.Install.SQL;

    public class SetInstallSetting : SimpleAction
    {
        public SetInstallSetting.Tokens InputTokens = new SetInstallSetting.Tokens();

        public override TargetParameterCollection TargetParameters => InputTokens.TargetParameters;

        public override bool Execute()
        {
            var result = true;

            Log.WriteIndent("Start");

            // An invalid connection string returns true without writing anything, so the action is
            // not marked as failed.
            if (!DBQuery.IsValidConnectionString(InputTokens.ConnectionString))
            {
                Log.WriteWarning("Unable to set install setting, no valid connection string given.");
                return true;
            }

            try
            {
                // Update-or-insert keyed on Name. A null name or value is sent as an empty string.
                DBQuery.RunQuery(
                    "IF EXISTS(SELECT * from [HostServer].[HostServerSetting] WHERE [Name]=@settingName)  " +
                    "BEGIN   UPDATE [HostServer].[HostServerSetting] SET [Value] = @settingValue   " +
                    "WHERE [Name] = @settingName  END  " +
                    "ELSE   BEGIN   " +
                    "INSERT INTO [HostServer].[HostServerSetting] ([Name],[Value]) VALUES(@settingName, @settingValue) " +
                    "END ", InputTokens.ConnectionString, 5, true, System.Data.CommandType.Text, new[]
                    {
                        new System.Data.SqlClient.SqlParameter("@settingName", InputTokens.SettingName ?? string.Empty),
                        new System.Data.SqlClient.SqlParameter("@settingValue", InputTokens.SettingValue ?? string.Empty)
                    });

                // LastException is rethrown so that the catch below logs it and sets the false
                // result.
                if (!string.IsNullOrEmpty(DBQuery.LastException))
                {
                    throw new Exception(DBQuery.LastException);
                }
            }
            catch (Exception ex)
            {
                result = false;
                Log.WriteError($"Could not set install setting: {ex}");
            }

            Log.WriteUnindent($"End: Result: {result}");
            return result;
        }

        public override bool Populate(Targets.Target target)
        {
            return InputTokens.Load(target);
        }

        public class Tokens : SqlTokenPayload
        {
            [InputParameter("SettingName"), Required]
            public string SettingName { get; set; }

            [InputParameter("SettingValue"), Required]
            public string SettingValue { get; set; }
        }
    }
}
