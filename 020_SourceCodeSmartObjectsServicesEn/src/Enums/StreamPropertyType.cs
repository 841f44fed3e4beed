namespace SourceCode.SmartObjects.Services.Endpoints.OData.Enums
{
    /// <summary>
    /// Parts of a stream property in the JSON format.
    /// </summary>
    public enum StreamPropertyType
    {
        //http://www.odata.org/developers/protocols/json-format#FormatStreams
        Stream, // Contains either the value of a binary property encoded as a base-64 string, or a representation of an object or tree with its property values.
        MimeType, // Contains the MIME content-type of the binary value for a property that is represented as a stream.
        Path, //Contains a path that can be used to access the stream binary over a separate channel, represented as a stream.
        Hyperlink //Contains a path that can be used to access the stream binary over the same channel, represented as a stream.
    }
}
