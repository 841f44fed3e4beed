/*
 * Gives four placements: first, last, or either side of the serialize methods.
 */
#pragma warning disable CA1717
namespace SourceCode.SmartObjects.Services.Endpoints.Rest
{
    internal enum MethodPosition
    {
        BeforeSerializeMethod,
        AfterSerializeMethods,
        Last,
        First,
    }
}
