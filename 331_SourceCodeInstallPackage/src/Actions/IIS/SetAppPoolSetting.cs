using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Web;

namespace SourceCode.Install.Package.Actions.IIS
{
    /// <summary>
    /// Sets an app pool setting.
    /// </summary>
    public class SetAppPoolSetting : RetryableAction
    {
        /// <summary>
        /// Gets/Sets the Target Parameters for the Target in this script.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("AppPoolName", true) { Required = true },
            new TargetParameter("SettingName", true) { Required = true },
            new TargetParameter("SettingValue", true) { Required = true }
        };

        /// <summary>
        /// Creates a new instance of SetAppPoolSetting.
        /// </summary>
        public SetAppPoolSetting()
        {
            // A retry reads all three values again and reapplies the setting.
            this.RetryMethod = this.Set;
        }

        /// <summary>
        /// This method performs the actual action.
        /// </summary>
        /// <param name="target">The target being executed.</param>
        /// <returns>True (if successful); otherwise False.</returns>
        public bool Set(Target target)
        {
            Log.Write("Start setting app pool setting.");
            string appPoolName = target.GetValue(TargetParameters["AppPoolName"]);
            string settingName = target.GetValue(TargetParameters["SettingName"]);
            string settingValue = target.GetValue(TargetParameters["SettingValue"]);

            // The setting name and value are passed through unchanged; this action does no
            // validation of either.
            bool successful = AppPool.SetAppPoolSetting(appPoolName, settingName, settingValue);
            // The outcome of AppPool.SetAppPoolSetting is passed through LogWarningsErrors, which
            // decides the returned value.
            return this.LogWarningsErrors(successful, target);
        }
    }
}
