// Stand-in for a CertEnroll enumeration: the values the installers use.
namespace CERTENROLLLib
{
    public enum AlgorithmFlags
    {
        AlgorithmFlagsNone = 0,
    }
}
