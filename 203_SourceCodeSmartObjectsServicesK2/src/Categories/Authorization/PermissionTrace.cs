/*
 * A plain record of seven string properties with no logic. Every value, including the identity and
 * action-right details, is set and read by callers without validation.
 */
using System;

namespace SourceCode.SmartObjects.Services.K2Management.Categories.Authorization
{
    public class PermissionTrace
    {
        public String Path { get; set; }

        public String EntityType { get; set; }

        public String ClassName { get; set; }

        public String IdentityDisplayName { get; set; }

        public String FullyQualifiedName { get; set; }

        public String IdentityType { get; set; }

        public String ActionRight { get; set; }
    }
}
