/*
 * Applies the host's JSON conventions to MVC: camelCase property names, nulls omitted on write,
 * enums as camelCase strings, plus the host's own object and double converters.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using SourceCode.JsServiceProvider.Host.Helpers;

namespace SourceCode.JsServiceProvider.Host.Config;

internal static class JsonConfiguration
{
    public static void SetSerializerOptions(JsonOptions? options)
    {
        var serializer = options?.JsonSerializerOptions;

        if (serializer == null)
        {
            return;
        }

        serializer.DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull;
        serializer.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
        // The false argument disallows integer enum values, so a numeric enum in request JSON
        // fails to deserialize.
        serializer.Converters.Add(new System.Text.Json.Serialization.JsonStringEnumConverter(JsonNamingPolicy.CamelCase, false));
        serializer.Converters.Add(new ObjectToInferredTypesConverter());
        serializer.Converters.Add(new DoublesConverter());
    }
}
