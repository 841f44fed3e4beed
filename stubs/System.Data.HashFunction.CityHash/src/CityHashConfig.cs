// Stand-in for the CityHash package of the Data.HashFunction libraries (not served here): see the project file.
namespace System.Data.HashFunction.CityHash
{
    /// <summary>
    /// Settings of a CityHash instance; only the 64-bit size is computed here.
    /// </summary>
    public class CityHashConfig
    {
        public int HashSizeInBits { get; set; } = 32;
    }
}
