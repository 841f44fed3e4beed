/*
 * Signed-byte version codes, with None as zero and Current naming the newest.
 */
namespace SourceCode.Hosting.Client.BaseAPI
{
    class Versions
    {
        public const sbyte None = 0;
        public const sbyte v4610 = 5;
        public const sbyte v4611 = 8;
        public const sbyte v4612 = 12;
        /// <summary>
        /// Current aliases v4612, so adding a newer code requires editing this line.
        /// </summary>
        public const sbyte Current = v4612;
    }
}
