/*
 * Holds the Swagger title, description and parameter text plus its route; FileName is derived from
 * Route, giving swagger.json.
 */
namespace SourceCode.JsServiceProvider.Host.Constants;
internal static class SwaggerConstants
{
    public const string EnvironmentIdDescription = "Unique id of the environment of the request.";

    public const string ApiTitle = "JavaScript Service Provider API";

    public const string Route = "swagger";

    public const string FileName = $"{Route}.json";

    public const string ApiDescription = "The JavaScript Service Provider API.";
}
