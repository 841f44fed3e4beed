/*
 * Converts objects between types, either creating a new destination or filling one that is passed
 * in.
 */
namespace SourceCode.Client
{
    public interface ITranslatorService
    {
        TDest Translate<TSource, TDest>(TSource source);
        TDest Translate<TSource, TDest>(TSource source, TDest destination);
    }
}
