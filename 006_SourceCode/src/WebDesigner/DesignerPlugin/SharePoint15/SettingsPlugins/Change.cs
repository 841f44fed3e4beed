using System;

namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SettingsPlugins
{
    /// <summary>
    /// A settings change of a given type, with optional extra data that can be replaced after
    /// construction (as the forms plug-in's Change).
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Type={Type}")]
    public class Change
    {
        public Change(ChangeType changeType, Object extraData = null)
        {
            Type = changeType;
            ExtraData = extraData;
        }

        public ChangeType Type { get; private set; }
        public Object ExtraData { get; set; }
    }
}
