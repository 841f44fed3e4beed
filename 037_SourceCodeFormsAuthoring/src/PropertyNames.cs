namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// The names a validation group control saves its properties and XML attributes under.
    /// </summary>
    internal static class PropertyNames
    {
        internal const string ID = "ID";
        internal const string ControlGuid = "ControlGuid";
        internal const string ControlName = "ControlName";
        internal const string ControlDisplayName = "ControlDisplayName";
        internal const string InstanceID = "InstanceID";
        internal const string InstanceGuid = "InstanceGuid";
        internal const string IsRequired = "IsRequired";
        internal const string Conditions = "Conditions";
    }
}
