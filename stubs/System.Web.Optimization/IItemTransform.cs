// Stand-in (see the project file): a transform of one file's content as it is joined into a bundle.
namespace System.Web.Optimization
{
    public interface IItemTransform
    {
        string Process(string includedVirtualPath, string input);
    }
}
