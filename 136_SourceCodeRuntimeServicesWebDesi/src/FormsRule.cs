/*
 * Describes a rule by guid, names, source id and type, rule type, and instance and sub-form guids,
 * all held as strings.
 */
namespace SourceCode.Runtime.Services.WebDesigner
{
    public class FormsRule
    {
        public string Guid { get; set; }
        public string DisplayName { get; set; }
        public string Name { get; set; }
        public string SourceId { get; set; }
        public string SourceType { get; set; }
        public string Type { get; set; }
        public string InstanceGuid { get; set; }
        public string SubFormGuid { get; set; }

        /// <summary>
        /// Argument order differs from property order: type is the sixth argument, ahead of
        /// instanceGuid and subFormGuid.
        /// </summary>
        public FormsRule(string guid, string displayName, string name, string sourceId, string sourceType,
            string type, string instanceGuid, string subFormGuid)
        {
            Guid = guid;
            DisplayName = displayName;
            Name = name;
            SourceId = sourceId;
            SourceType = sourceType;
            InstanceGuid = instanceGuid;
            SubFormGuid = subFormGuid;
            Type = type;
        }

        /// <summary>
        /// Only Guid is set here; every other property stays null.
        /// </summary>
        public FormsRule(string guid)
        {
            Guid = guid;
        }
    }
}
