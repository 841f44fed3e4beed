/*
 * Drives the Win32 CryptoAPI to make self-signed certificates backed by a key pair in a freshly
 * created key container. Calls go in order: Open acquires a provider handle on a new container,
 * CreateSelfSignedCertificate generates an exchange key there and has crypt32 build and sign the
 * certificate against that container, and Dispose releases the handle. The handle and container
 * name are the state these calls share.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace SourceCode.Security.Cryptography.Certificates
{
  /// <summary>
  /// A CryptoAPI provider context over a new key container, used to generate keys and
  /// self-signed certificates whose private key stays in that container.
  /// </summary>
  sealed class CryptContext : IDisposable
  {
    const int PROV_RSA_FULL = 1;
    const int CRYPT_NEWKEYSET = 0x8;
    const int CRYPT_EXPORTABLE = 0x1;
    const string Sha256RsaOid = "1.2.840.113549.1.1.11";

    IntPtr _handle;
    string _containerName;

    public void Open()
    {
      // A second Open keeps the same handle and container; after Dispose has cleared the handle,
      // Open makes a new container.
      if (_handle != IntPtr.Zero)
        return;

      _containerName = Guid.NewGuid().ToString();
      if (!CryptAcquireContext(out _handle, _containerName, null, PROV_RSA_FULL, CRYPT_NEWKEYSET))
        Win32ErrorHelper.ThrowExceptionIfGetLastErrorIsNotZero();
    }

    public X509Certificate2 CreateSelfSignedCertificate(SelfSignedCertificateProperties properties)
    {
      if (_handle == IntPtr.Zero)
        throw new InvalidOperationException("The context is not open.");

      using (var key = GenerateKey(KeyType.Exchange, properties.KeyBitLength, properties.IsPrivateKeyExportable))
      {
        var name = properties.Name.RawData;
        // The array is pinned so the garbage collector can't move it while native code reads it
        // through the raw pointer; the finally below unpins it.
        var pin = GCHandle.Alloc(name, GCHandleType.Pinned);
        try
        {
          var nameBlob = new CryptBlob { Length = name.Length, Data = pin.AddrOfPinnedObject() };
          // These details tie the certificate's private key to this context's container and key
          // spec, so the key can be found from the returned certificate.
          var provInfo = new CryptKeyProvInfo { ContainerName = _containerName, ProviderType = PROV_RSA_FULL, KeySpec = (int)key.Type };
          var algorithm = new CryptAlgorithmIdentifier { ObjectId = Sha256RsaOid };
          var from = ToSystemTime(properties.ValidFrom);
          var to = ToSystemTime(properties.ValidTo);

          var certificate = CertCreateSelfSignCertificate(_handle, ref nameBlob, 0, ref provInfo, ref algorithm, ref from, ref to, IntPtr.Zero);
          if (certificate == IntPtr.Zero)
            Win32ErrorHelper.ThrowExceptionIfGetLastErrorIsNotZero();

          try
          {
            // The certificate object takes its own copy of the native context.
            return new X509Certificate2(certificate);
          }
          finally
          {
            // The native context is freed whether or not wrapping it succeeds.
            CertFreeCertificateContext(certificate);
          }
        }
        finally
        {
          pin.Free();
        }
      }
    }

    CryptKey GenerateKey(KeyType type, int keyBitLength, bool exportable)
    {
      IntPtr key;
      // The key length goes in the upper 16 bits of the flags.
      int flags = (keyBitLength << 16) | (exportable ? CRYPT_EXPORTABLE : 0);

      if (!CryptGenKey(_handle, (int)type, flags, out key))
        Win32ErrorHelper.ThrowExceptionIfGetLastErrorIsNotZero();

      // Returns a KeyExchangeKey for exchange keys and a SignatureKey for any other type, each
      // holding this context and the native handle.
      return type == KeyType.Exchange ? (CryptKey)new KeyExchangeKey(this, key) : new SignatureKey(this, key);
    }

    internal void DestroyKey(CryptKey key)
    {
      // CryptDestroyKey releases the handle only; a key pair generated in a container stays stored
      // there.
      CryptDestroyKey(key.Handle);
    }

    public void Dispose()
    {
      // The field is cleared before the release, so a repeated Dispose finds zero and does
      // nothing.
      var handle = _handle;
      _handle = IntPtr.Zero;

      if (handle != IntPtr.Zero)
        CryptReleaseContext(handle, 0);
    }

    static SystemTime ToSystemTime(DateTime value)
    {
      // ToUniversalTime treats a Local or Unspecified value as local time; a Utc value is
      // unchanged.
      value = value.ToUniversalTime();
      return new SystemTime
      {
        Year = (short)value.Year,
        Month = (short)value.Month,
        DayOfWeek = (short)value.DayOfWeek,
        Day = (short)value.Day,
        Hour = (short)value.Hour,
        Minute = (short)value.Minute,
        Second = (short)value.Second,
        Milliseconds = (short)value.Millisecond
      };
    }

    #region Native

    [StructLayout(LayoutKind.Sequential)]
    struct CryptBlob
    {
      public int Length;
      public IntPtr Data;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct CryptKeyProvInfo
    {
      public string ContainerName;
      public string ProviderName;
      public int ProviderType;
      public int Flags;
      public int ProviderParameterCount;
      public IntPtr ProviderParameters;
      public int KeySpec;
    }

    [StructLayout(LayoutKind.Sequential)]
    struct CryptAlgorithmIdentifier
    {
      /// <summary>
      /// The native identifier is an ANSI string, hence LPStr.
      /// </summary>
      [MarshalAs(UnmanagedType.LPStr)]
      public string ObjectId;
      public CryptBlob Parameters;
    }

    /// <summary>
    /// Sequential layout with fields in this order matches the native structure; reordering them
    /// would corrupt the call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct SystemTime
    {
      public short Year;
      public short Month;
      public short DayOfWeek;
      public short Day;
      public short Hour;
      public short Minute;
      public short Second;
      public short Milliseconds;
    }

    [DllImport("advapi32.dll", EntryPoint = "CryptAcquireContextW", CharSet = CharSet.Unicode, SetLastError = true)]
    static extern bool CryptAcquireContext(out IntPtr provider, string container, string providerName, int providerType, int flags);

    [DllImport("advapi32.dll", SetLastError = true)]
    static extern bool CryptGenKey(IntPtr provider, int algorithm, int flags, out IntPtr key);

    [DllImport("advapi32.dll", SetLastError = true)]
    static extern bool CryptDestroyKey(IntPtr key);

    [DllImport("advapi32.dll", SetLastError = true)]
    static extern bool CryptReleaseContext(IntPtr provider, int flags);

    [DllImport("crypt32.dll", SetLastError = true)]
    static extern IntPtr CertCreateSelfSignCertificate(IntPtr provider, ref CryptBlob subjectIssuer, int flags, ref CryptKeyProvInfo keyProvInfo,
      ref CryptAlgorithmIdentifier signatureAlgorithm, ref SystemTime startTime, ref SystemTime endTime, IntPtr extensions);

    [DllImport("crypt32.dll", SetLastError = true)]
    static extern bool CertFreeCertificateContext(IntPtr certificate);

    #endregion
  }
}
