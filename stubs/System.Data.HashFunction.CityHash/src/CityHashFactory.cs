// Stand-in for the CityHash package of the Data.HashFunction libraries (not served here): see the project file.
namespace System.Data.HashFunction.CityHash
{
    /// <summary>
    /// Creates CityHash instances from a config.
    /// </summary>
    public class CityHashFactory
    {
        public static CityHashFactory Instance { get; } = new CityHashFactory();

        public ICityHash Create(CityHashConfig config)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            return new CityHash64(config.HashSizeInBits);
        }
    }
}
