using System;
using SourceCode.Forms.Authoring;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Forms.Design.Upgrading
{
    /// <summary>
    /// Loads form and view definitions, upgrading those written in an older definition version to the current one.
    /// </summary>
    public static class DefinitionUtility
    {
        public static Form LoadForm(BaseAPIConnection connection, string definition)
        {
            bool isUpgraded;
            return LoadForm(connection, definition, null, out isUpgraded);
        }

        public static Form LoadForm(BaseAPIConnection connection, string definition, IInfoProvider infoProvider, out bool isUpgraded)
        {
            using (var upgradeUtility = new UpgradeUtility(connection, infoProvider))
            {
                return upgradeUtility.LoadForm(definition, out isUpgraded);
            }
        }

        public static View LoadView(BaseAPIConnection connection, string definition)
        {
            bool isUpgraded;
            return LoadView(connection, definition, null, out isUpgraded);
        }

        public static View LoadView(BaseAPIConnection connection, string definition, IInfoProvider infoProvider, out bool isUpgraded)
        {
            using (var upgradeUtility = new UpgradeUtility(connection, infoProvider))
            {
                return upgradeUtility.LoadView(definition, out isUpgraded);
            }
        }

        /// <summary>
        /// The upgrade steps read only the application's own configuration, through ConfigurationManager, when they
        /// run; nothing has to be set up before the first one.
        /// </summary>
        internal static void EnsureConfiguration()
        {
        }
    }
}
