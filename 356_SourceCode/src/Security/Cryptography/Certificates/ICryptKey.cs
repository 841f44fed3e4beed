/*
 * Wraps a native key handle together with its key type and the context that created it. When
 * disposed, the key is handed back to that context for destruction.
 */
using System;

namespace SourceCode.Security.Cryptography.Certificates
{
  abstract class CryptKey : IDisposable
  {
    readonly internal IntPtr Handle;
    public readonly KeyType Type;
    readonly CryptContext _ctx;
    int _disposed;

    protected CryptKey(KeyType type, CryptContext ctx, IntPtr handle)
    {
      _ctx = ctx;
      Handle = handle;
      Type = type;
    }
    ~CryptKey()
    {
      Dispose(false);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    void Dispose(bool disposing)
    {
      // Only the first explicit Dispose reaches the context; finalizer calls pass false and return
      // here.
      if (!disposing || System.Threading.Interlocked.Exchange(ref _disposed, 1) != 0)
        return;

      if (_ctx != null)
        _ctx.DestroyKey(this);
    }
  }

  sealed class KeyExchangeKey : CryptKey
  {
    internal KeyExchangeKey(CryptContext ctx, IntPtr handle) : base(KeyType.Exchange, ctx, handle) { }
  }

  sealed class SignatureKey : CryptKey
  {
    internal SignatureKey(CryptContext ctx, IntPtr handle) : base(KeyType.Signature, ctx, handle) { }
  }
}
