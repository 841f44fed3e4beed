// Stand-in: a feature licence of the licensing library.
namespace SourceCode.Features.Licensing
{
    public interface ILicense
    {
    }
}
