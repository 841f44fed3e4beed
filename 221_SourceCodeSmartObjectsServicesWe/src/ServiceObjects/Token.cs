/*
 * Issues and checks API key tokens that are stored in the database through stored procedures.
 * Create makes a token from 16 random bytes hashed with SHA-512 and Base64-encoded, records it
 * under the Token name and returns it; Refresh sends such a token in its request header. Validate
 * asks the database whether a given token is valid and exposes the answer through IsValid.
 */
namespace SourceCode.SmartObjects.Services.WebApiSettings.ServiceObjects
{
  using System;
  using System.Data;
  using System.Security.Cryptography;
  using Contexts;
  using Data;
  using Interfaces;
  using Security;
  using ServiceSDK.Attributes;
  using ServiceSDK.Objects;
  using ServiceSDK.Types;

  [ServiceObject(ServiceObjectName, ServiceObjectName, null)]
  public class Token : IToken
  {
    internal const string ServiceObjectName = "Token";
    private readonly IDacFactory _k2DbDacFactory;

    public Token() : this(null) { }

    public Token(IDacFactory k2DbDacFactory) => _k2DbDacFactory = k2DbDacFactory ?? new DacFactory();

    [Property("IsValid", SoType.YesNo, "IsValid", null)]
    public bool IsValid { get; set; }

    /// <summary>
    /// There is no admin check and no required permissions, so BrokerSecurity lets any named user
    /// call this method.
    /// </summary>
    [AccessMethod(CheckServerAdmin = false)]
    [Method("Validate", MethodType.Read, "Validate", null, new string[] { }, new string[] { }, new[] { "IsValid" })]
    public Token Validate([Parameter("Token", SoType.Text, "Token", null, true)] string token)
    {
      // A blank token returns at once and leaves IsValid unchanged, which is false on a new
      // instance.
      if (string.IsNullOrWhiteSpace(token))
        return this;

      using (var dac = _k2DbDacFactory.Create())
      {
        var retval = SourceCode.Data.DbRefValue.CreateReturn();
        dac.ExecuteNonQuery(CommandType.StoredProcedure, "[WebAPI].[ValidateToken]", new object[] { ServiceObjectName, token, "ReturnValue", retval });
        // A return value of 1 from the procedure means valid, and any other value sets IsValid to
        // false.
        IsValid = retval.Result == 1;
      }

      return this;
    }

    public string Create()
    {
      // SHA-512 output is 64 bytes, so the Base64 token is always 88 characters long.
      string token = Convert.ToBase64String(HashBytes(RandomBytes(16)));
      using (var dac = _k2DbDacFactory.Create())
        dac.ExecuteNonQuery(CommandType.StoredProcedure, "[WebAPI].[AddToken]", new object[] { ServiceObjectName, token });

      return token;
    }

    private static byte[] HashBytes(byte[] text)
    {
      using (var sha512 = new SHA512Managed())
        return sha512.ComputeHash(text);
    }

    private static byte[] RandomBytes(int size)
    {
      var array = new byte[size];
      using (var generator = new RNGCryptoServiceProvider())
      {
        generator.GetBytes(array);
        return array;
      }
    }
  }
}
