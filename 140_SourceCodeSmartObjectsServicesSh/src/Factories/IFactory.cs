/*
 * Generic factory contract whose single method produces a T instance.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Factories
{
    public interface IFactory<T>
    {
        T Create();
    }
}
