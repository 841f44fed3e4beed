/*
 * Plain data holder for a content type's id, name, method name and default flag.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.Objects
{
    public class SFContentType: Interfaces.ISFContentType
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string MethodName { get; set; }
        public bool IsDefault { get; set; } 

        /// <summary>
        /// Starts with an empty id and name and is not default; neither constructor sets
        /// MethodName, so it stays null until assigned.
        /// </summary>
        public SFContentType() : this(string.Empty, string.Empty, false)
        { }

        public SFContentType(string id, string name, bool isDefault)
        {
            Id = id;
            Name = name;
            IsDefault = isDefault;
        }
    }
}
