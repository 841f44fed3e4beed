/*
 * Routes a SCIM request first to the instruction builder for its resource type and then to the
 * operation for its method. Create and Replace deserialize the body as the full resource, Update
 * deserializes it as a patch, and Delete uses only the resource id and never reads the body. An
 * unknown resource type or method raises NotSupportedException.
 */
namespace SourceCode.Sync.Providers.Scim.Instructions
{
    using Newtonsoft.Json;
    using SourceCode.Models.Scim.Patching;
    using SourceCode.Sync.Abstractions.Enums;
    using SourceCode.Sync.Interfaces;
    using SourceCode.Sync.Providers.Scim.Interfaces;
    using System;
    using System.Collections.Generic;

    internal static class InstructionBuilderFactory
    {
        public static IEnumerable<ISyncInstruction> BuildInstructions(string resourceId, ResourceType resourceType, ResourceMethod resourceMethod, string jsonString, Action<string> setResourceId, IScimIdentityService identityService)
        {
            var builder = GetResourceBuilder(resourceType);

            switch (resourceMethod)
            {
                case ResourceMethod.Create: 
                    return builder.CreateOperation(resourceId, builder.LoadFromJsonString(jsonString), setResourceId, identityService);

                case ResourceMethod.Delete: 
                    return builder.DeleteOperation(resourceId);

                case ResourceMethod.Update: 
                    return builder.UpdateOperation(resourceId, builder.LoadPatchResourceFromJsonString(jsonString), identityService);

                case ResourceMethod.Replace:
                    return builder.ReplaceOperation(resourceId, builder.LoadFromJsonString(jsonString), identityService);

                default:
                    throw new NotSupportedException($"Resource Method: {resourceMethod}");
            }
        }

        /// <summary>
        /// A new builder instance is created on every call; User and Group are the only resource
        /// types handled, and any other value throws.
        /// </summary>
        internal static IInstructionBuilder GetResourceBuilder(ResourceType resourceType)
        {
            switch (resourceType)
            {
                case ResourceType.User:
                    return new UserInstructionBuilder();
                case ResourceType.Group:
                    return new GroupInstructionBuilder();
                default:
                    throw new NotSupportedException($"Resource Type: {resourceType}");
            }
        }

        /// <summary>
        /// Null, empty or whitespace input is rejected before Json.NET runs. Any other text goes
        /// straight to JsonConvert.DeserializeObject, so malformed JSON surfaces as that library's
        /// exception.
        /// </summary>
        public static T LoadFromJsonString<T>(string jsonString)
        {
            if (string.IsNullOrWhiteSpace(jsonString))
                throw new ArgumentNullException(nameof(jsonString));

            return JsonConvert.DeserializeObject<T>(jsonString);
        }
    }
}
