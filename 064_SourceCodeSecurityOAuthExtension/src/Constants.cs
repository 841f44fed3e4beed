/*
 * Holds the HTTP method and the JSON field names that the request and response models share, so
 * the serialization attributes and the key lookup in AuthRequest use identical strings.
 */
namespace SourceCode.Security.OAuth.Extensions
{
    internal static class Constants
    {
        public static class Method
        {
            public const string Post = "POST";
        }

        public static class Models
        {
            /// <summary>
            /// These three request keys are also matched, ignoring case, against token value names
            /// by AuthRequest.Create.
            /// </summary>
            public const string TenancyName = "tenancyName";
            public const string UsernameOrEmailAddress = "usernameOrEmailAddress";
            public const string Password = "password";

            // AuthResponse fields:
            public const string Result = "result";
            public const string TargetUrl = "targetUrl";
            public const string Success = "success";
            public const string Error = "error";
            public const string UnAuthorizedRequest = "unAuthorizedRequest";
            public const string Abp = "_abp";
        }
    }
}
