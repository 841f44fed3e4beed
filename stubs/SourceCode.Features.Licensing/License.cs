// Stand-in: the licensing library's licence factory. It always refuses.
namespace SourceCode.Features.Licensing
{
    using System;

    public static class License
    {
        public static ILicense Create(byte[] nonce, byte[] identifier)
        {
            throw new UnauthorizedAccessException("No feature licence is available.");
        }
    }
}
