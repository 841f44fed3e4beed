// Stand-in for the CityHash package of the Data.HashFunction libraries (not served here): see the project file.
namespace System.Data.HashFunction.CityHash
{
    /// <summary>
    /// A CityHash function.
    /// </summary>
    public interface ICityHash : IHashFunction
    {
    }
}
