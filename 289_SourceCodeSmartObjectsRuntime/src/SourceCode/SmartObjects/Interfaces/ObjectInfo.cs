namespace SourceCode.SmartObjects.Interfaces
{
    /// <summary>
    /// An object to verify: its id, its system name, and its kind in ExtraData ("smartobject",
    /// "servicetype", or the service type of a service instance).
    /// </summary>
    public class ObjectInfo
    {
        public string ObjectUID { get; set; }

        public string SystemName { get; set; }

        public string ExtraData { get; set; }
    }
}
