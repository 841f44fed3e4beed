/// <summary>
/// Hashes a string by starting from a fixed seed and, for each character, XORing it in then
/// multiplying by 16777619; null gives 0 and an empty string gives the seed.
/// </summary>
internal sealed class HashCodeCombiner
{
    internal static uint ComputeStringHash(string s)
    {
        uint hash = 0;
        if (s != null)
        {
            // 32 bits = 16777619
            hash = (uint)2166136261;
            for (int i = 0; i < s.Length; i++)
                hash = (s[i] ^ hash) * 16777619;
        }
        return hash;
    }
}
