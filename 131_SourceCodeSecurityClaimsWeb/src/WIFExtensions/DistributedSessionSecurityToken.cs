/*
 * A session security token that can be serialized into a shared cache even when its principal
 * carries a Windows identity. On serialization, GetObjectData rewrites the base token's binary XML
 * to remove the Windows logon name attribute and stores that name next to the stripped bytes. On
 * deserialization the protected constructor first rebuilds a plain token from the stored data,
 * then logs the user on again by UPN to get a fresh WindowsIdentity, and GetPrincipalResult merges
 * the two principals. The session dictionary that encodes the binary XML is found once by
 * reflection and cached.
 */
using System;
using System.IdentityModel.Tokens;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Claims;
using System.Security.Principal;
using System.Xml;
using SourceCode.Security.Windows;

namespace SourceCode.Security.Claims.Web.WIFExtensions
{
  [Serializable]
  public class DistributedSessionSecurityToken : SessionSecurityToken
  {
    /// <summary>
    /// The base token keeps its serialized bytes under this key; GetObjectData replaces that value
    /// under the same key, so base deserialization finds the stripped bytes where it expects them.
    /// </summary>
    protected const String TokenSerializationInfoKey = "SessionToken";
    protected const String WindowsSecurityTokenStubElementName = "WindowsSecurityTokenStub";
    protected const String AuthenticationTypeAttributeName = "AuthenticationType";
    protected const String WindowsLogonNameAttributeName = "WindowsLogonName";


    /// <summary>
    /// Filled lazily by GetSessionDictionaryInstance; the binary XML reader and writer need it to
    /// resolve dictionary-encoded names.
    /// </summary>
    private static IXmlDictionary _sessionDictionaryInstance;

    /// <summary>
    /// Holds the Id to report, so a token rebuilt from a progenitor keeps the progenitor's Id.
    /// </summary>
    private String _id;

    public DistributedSessionSecurityToken(ClaimsPrincipal claimsPrincipal)
      : this(claimsPrincipal, (string)null)
    { }

    public DistributedSessionSecurityToken(ClaimsPrincipal claimsPrincipal, TimeSpan lifetime)
      : this(claimsPrincipal, null, DateTime.UtcNow, DateTime.UtcNow + lifetime)
    { }

    /// <summary>
    /// The lifetime starts now and lasts SessionSecurityTokenHandler.DefaultTokenLifetime.
    /// </summary>
    public DistributedSessionSecurityToken(ClaimsPrincipal claimsPrincipal, string context)
      : this(claimsPrincipal, context, DateTime.UtcNow, DateTime.UtcNow + SessionSecurityTokenHandler.DefaultTokenLifetime)
    { }

    /// <summary>
    /// Each new session gets a fresh UniqueId as its context id, an empty endpoint id and no key.
    /// </summary>
    public DistributedSessionSecurityToken(ClaimsPrincipal claimsPrincipal, String context, DateTime? validFrom, DateTime? validTo)
      : this(claimsPrincipal, new UniqueId(), context, String.Empty, validFrom, validTo, null)
    { }

    public DistributedSessionSecurityToken(ClaimsPrincipal claimsPrincipal, String context, String endpointId, DateTime? validFrom, DateTime? validTo)
      : this(claimsPrincipal, new UniqueId(), context, endpointId, validFrom, validTo, null)
    { }

    public DistributedSessionSecurityToken(ClaimsPrincipal claimsPrincipal, UniqueId contextId, String context, String endpointId, TimeSpan lifetime, SymmetricSecurityKey key)
      : this(claimsPrincipal, contextId, context, endpointId, DateTime.UtcNow, lifetime, key)
    { }

    public DistributedSessionSecurityToken(ClaimsPrincipal claimsPrincipal, UniqueId contextId, String context, String endpointId, DateTime validFrom, TimeSpan lifetime, SymmetricSecurityKey key)
      : this(claimsPrincipal, contextId, context, endpointId, validFrom, validFrom + lifetime, key)
    { }

    public DistributedSessionSecurityToken(ClaimsPrincipal claimsPrincipal, UniqueId contextId, String context, String endpointId, DateTime? validFrom, DateTime? validTo, SymmetricSecurityKey key)
      : base(claimsPrincipal, contextId, context, endpointId, validFrom, validTo, key)
    {
      _id = base.Id;
    }

    /// <summary>
    /// Copies everything except the principal from the progenitor; the key is its first key when
    /// that is symmetric and null otherwise.
    /// </summary>
    internal DistributedSessionSecurityToken(ClaimsPrincipal claimsPrincipal, SessionSecurityToken progenitor)
      : base(GetPrincipalResult(claimsPrincipal, progenitor), progenitor.ContextId, progenitor.Context, progenitor.EndpointId, progenitor.ValidFrom, progenitor.ValidTo, progenitor.SecurityKeys.FirstOrDefault() as SymmetricSecurityKey)
    {
      _id = progenitor.Id;
    }

    /// <summary>
    /// Deserialization runs in two steps: GetBaseInstance rebuilds a plain token from info, and
    /// GetPrincipalOveride returns a rebuilt Windows principal, or null, in which case the
    /// progenitor's principal is used unchanged.
    /// </summary>
    protected DistributedSessionSecurityToken(SerializationInfo info, StreamingContext context)
      : this(GetPrincipalOveride(info, context), GetBaseInstance(info, context))
    { }

    /// <summary>
    /// The ignored string only gives this constructor a signature distinct from the protected one,
    /// so it reaches the base deserialization constructor without recursing.
    /// </summary>
    private DistributedSessionSecurityToken(string ignored, SerializationInfo info, StreamingContext context)
      : base(info, context)
    { }

    public override string Id
    {
      get
      {
        // When _id is still empty, the base Id is read once and kept.
        if (String.IsNullOrEmpty(_id))
        {
          _id = base.Id;
        }
        return _id;
      }
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      string windowsLogonName = null;
      // Only principals holding a WindowsIdentity take the rewriting path; all others serialize
      // like the base with DST-WI set to false.
      if (ClaimsPrincipal.Identities.Any(x => x is WindowsIdentity))
      {
        var innerInfo = new SerializationInfo(info.ObjectType, new FormatterConverter());
        // The base writes into a separate SerializationInfo so its SessionToken entry can be
        // swapped; adding the same name to info twice would throw.
        base.GetObjectData(innerInfo, new StreamingContext());
        var dictionary = GetSessionDictionaryInstance();
        var innerToken = innerInfo.GetValue(TokenSerializationInfoKey, typeof(byte[])) as byte[];

        byte[] outerToken = null;
        using (var outputMem = new MemoryStream())
        {
          using (var inputMem = new MemoryStream(innerToken))
          {
            using (var writer = XmlDictionaryWriter.CreateBinaryWriter(outputMem, dictionary))
            {
              using (var reader = XmlDictionaryReader.CreateBinaryReader(inputMem, dictionary, XmlDictionaryReaderQuotas.Max))
              {
                // Each top-level element is copied recursively by StripWindowsLogonName, which
                // also records the logon name it drops.
                while (reader.Read())
                {
                  StripWindowsLogonName(reader, writer, dictionary, ref windowsLogonName);
                }
              }
            }
          }
          outerToken = outputMem.ToArray();
        }

        // GetPrincipalOveride reads this flag to decide whether to rebuild a Windows identity from
        // the stored logon name.
        info.AddValue("DST-WI", true);
        info.AddValue("DST-WindowsLogonName", windowsLogonName);
        info.AddValue(TokenSerializationInfoKey, outerToken);
      }
      else
      {
        info.AddValue("DST-WI", false);
        base.GetObjectData(info, context);
      }
    }

    protected static IXmlDictionary GetSessionDictionaryInstance()
    {
      // The dictionary is looked up from a non-public framework type on the first call and reused
      // afterwards.
      if (_sessionDictionaryInstance == null)
      {
        // Get & Cache SessionDictionary.Instance
        var type = System.Reflection.Assembly.Load("System.IdentityModel, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089").GetType("System.IdentityModel.Claims.SessionDictionary");
        var p = type.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.GetProperty);
        _sessionDictionaryInstance = p.GetValue(null) as IXmlDictionary;
      }
      return _sessionDictionaryInstance;
    }

    private static SessionSecurityToken GetBaseInstance(SerializationInfo info, StreamingContext context)
    {
      return new DistributedSessionSecurityToken(null, info, context);
    }

    private static ClaimsPrincipal GetPrincipalOveride(SerializationInfo info, StreamingContext context)
    {
      ClaimsPrincipal principal;

      // GetObjectData writes DST-WI on both paths, so this read assumes data produced by that
      // method.
      if (info.GetBoolean("DST-WI"))
      {
        // The stored logon name is turned into a UPN and used for a new logon; the logon token is
        // disposed once the WindowsIdentity has been built from it.
        using (var upnToken = WindowsTokenClient.UpnLogon(ClaimsHelper.GetUpn(info.GetString("DST-WindowsLogonName"))))
        {
          principal = new ClaimsPrincipal(new WindowsIdentity(upnToken.Token, "Federation", WindowsAccountType.Normal, true));
        }
      }
      else
      {
        return null;
      }

      return principal;
    }

    /// <summary>
    /// With a null principal the progenitor's principal is returned as is. Otherwise each
    /// progenitor identity is matched by Name and AuthenticationType: on a match its claims are
    /// added to the existing identity, and if there is no match the whole identity is added. For
    /// example, a rebuilt Windows identity of type "Federation" picks up the claims of a progenitor
    /// identity with the same name and type.
    /// </summary>
    private static ClaimsPrincipal GetPrincipalResult(ClaimsPrincipal claimsPrincipal, SessionSecurityToken progenitor)
    {
      if (claimsPrincipal == null)
      {
        return progenitor.ClaimsPrincipal;
      }

      foreach (var progenitorClaimIdentity in progenitor.ClaimsPrincipal.Identities)
      {
        var principalIdentity = claimsPrincipal.Identities.FirstOrDefault(x => x.Name == progenitorClaimIdentity.Name && x.AuthenticationType == progenitorClaimIdentity.AuthenticationType);
        if (principalIdentity != null)
        {
          foreach (var claim in progenitorClaimIdentity.Claims)
          {
            principalIdentity.AddClaim(claim);
          }
        }
        else
        {
          claimsPrincipal.AddIdentity(progenitorClaimIdentity);
        }
      }

      return claimsPrincipal;
    }

    /// <summary>
    /// Copies the element at the reader's position, with its attributes, text and child elements,
    /// to the writer, leaving out the WindowsLogonName attribute and storing its value in
    /// windowsLogonName. Names and namespaces are mapped through the dictionary, and any not found
    /// fall back to its empty-string entry.
    /// </summary>
    private static void StripWindowsLogonName(XmlDictionaryReader reader, XmlDictionaryWriter writer, IXmlDictionary dictionary, ref string windowsLogonName)
    {
      var elementName = reader.Name;
      var isEmptyelement = reader.IsEmptyElement;
      System.Xml.XmlDictionaryString empty;
      System.Xml.XmlDictionaryString localName;
      System.Xml.XmlDictionaryString ns;
      // The dictionary must contain the empty string, since that entry is the fallback for every
      // name it cannot resolve.
      if (!dictionary.TryLookup(string.Empty, out empty))
      {
        throw new ArgumentException("dictionary");
      }

      if (!dictionary.TryLookup(reader.LocalName, out localName))
      {
        localName = empty;
      }

      if (!dictionary.TryLookup(reader.NamespaceURI, out ns))
      {
        ns = empty;
      }

      if (!string.IsNullOrEmpty(reader.Prefix))
      {
        writer.WriteStartElement(reader.Prefix, localName, ns);
      }
      else
      {
        writer.WriteStartElement(localName, ns);
      }

      if (reader.HasAttributes)
      {
        reader.MoveToFirstAttribute();
        do
        {
          // Inside a do-while, continue jumps to MoveToNextAttribute, so this attribute is read
          // but never written.
          if (String.Equals(reader.Name, WindowsLogonNameAttributeName, StringComparison.Ordinal))
          {
            windowsLogonName = reader.Value;
            continue;
          }
          if (!dictionary.TryLookup(reader.LocalName, out localName))
          {
            localName = empty;
          }

          if (!dictionary.TryLookup(reader.NamespaceURI, out ns))
          {
            ns = empty;
          }

          if (!string.IsNullOrEmpty(reader.Prefix))
          {
            writer.WriteAttributeString(reader.Prefix, localName, ns, reader.Value);
          }
          else
          {
            writer.WriteAttributeString(localName, ns, reader.Value);
          }
        }
        while (reader.MoveToNextAttribute());

        // The reader must go back from the attributes to the element before ReadStartElement can
        // consume it.
        reader.MoveToElement();
      }

      reader.ReadStartElement();
      if (!isEmptyelement)
      {
        while (reader.NodeType != XmlNodeType.EndElement && reader.Name != elementName)
        {
          switch (reader.NodeType)
          {
            case XmlNodeType.Element:
              StripWindowsLogonName(reader, writer, dictionary, ref windowsLogonName);
              break;
            // ReadString returns the text and moves the reader past it, so the loop moves forward.
            case XmlNodeType.Text:
              var s = reader.ReadString();
              writer.WriteString(s);
              break;
            // Node kinds other than elements and text are skipped and not copied to the output.
            default:
              reader.Skip();
              break;
          }
        }
        reader.ReadEndElement();
      }

      writer.WriteEndElement();
    }


  }
}
