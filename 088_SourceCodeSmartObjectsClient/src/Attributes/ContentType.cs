/*
 * Content encodings an attribute may declare; Base64String, zero, is the only one.
 */
using SourceCode.SmartObjects.Client.Attributes;

namespace SourceCode.SmartObjects.Client.Attributes
{
    public enum ContentType
    {
        Base64String = 0
    }
}
