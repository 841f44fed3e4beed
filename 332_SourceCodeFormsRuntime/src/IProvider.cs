/*
 * Hands out a sequence of items of the type argument on request.
 */
namespace SourceCode.Forms.Runtime
{
    internal interface IProvider<T>
    {
        System.Collections.Generic.IEnumerable<T> GetItems();
    }
}
