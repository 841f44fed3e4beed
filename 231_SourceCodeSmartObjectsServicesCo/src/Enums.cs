/*
 * Declares two enums whose members take implicit values counting from zero.
 */
namespace SourceCode.SmartObjects.Services.ConnectService
{
    public enum ConnectMethodType
    {
        Method,
        Serialization
    }

    public enum SerializationPropertyType
    {
        SerializedItem,
        SerializedArray
    }
}
