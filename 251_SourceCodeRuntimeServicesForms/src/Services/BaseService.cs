/*
 * Abstract base for a forms runtime service that answers find and get requests for complex types,
 * their properties, methods and nested types. FindItems and GetItem dispatch on the requested item
 * type. The find helpers widen the request into a wildcard type search, load each matching complex
 * type, and filter its members. Complex type lookup itself is left to GetComplexType, which
 * subclasses override, and runtime-flagged results then get a definition file item and a host
 * version attached. Validation, comparison, upgrade and cache-expiry hooks do nothing here.
 * GetReferenceInfo turns reference info from GetComplexType into information-level validation
 * results, and most entry points refuse to run once the instance is disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Xml.Linq;
using SourceCode.ComponentModel;
using Resources = SourceCode.Runtime.Services.Forms.Properties.Resources;
using Property = SourceCode.ComponentModel.Property;
using DataType = SourceCode.ComponentModel.DataType;
using SourceCode.ComponentModel.Services;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.IO;
using SourceCode.Logging;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.Forms.Properties;
using SourceCode.SmartObjects.Client;
using SourceCode.Text.RegularExpressions;

namespace SourceCode.Runtime.Services.Forms.Services
{
  public abstract class BaseService : RuntimeServiceBase, ISupportCacheExpiry, ISupportComparison, ISupportValidation, IUpgradeableRuntimeService, ISupportReferenceInfo
  {
    #region Fields

    /// <summary>
    /// These imported parts are filled by MEF composition through the Import attributes rather than
    /// by the constructor, so they stay null until composition has run.
    /// </summary>
    [Import(typeof(IFormsSessionData))]
    internal IFormsSessionData _formsSessionData;

    [Import(typeof(IFormsSessionCache))]
    internal IFormsSessionCache _formsSessionCache;

    [Import(typeof(ILogger))]
    internal ILogger _logger;

    [Import(typeof(IServerMarshaling))]
    internal IServerMarshaling _serverMarshaling;

    /// <summary>
    /// Set once by Dispose and never reset; after that the guards at the top of most members throw
    /// ObjectDisposedException.
    /// </summary>
    private bool disposed;

    #endregion Fields

    #region Ctor, Dispose

    /// <summary>
    /// Default constructor.
    /// </summary>
    protected BaseService()
    {
      return;
    }

    protected override void OnInitialize()
    {
      // A disposed instance cannot be initialized again, because the cleared imports would leave
      // it unusable.
      if (this.disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      base.OnInitialize();
    }

    /// <summary>
    /// Dispose managed resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // A repeated Dispose call skips the clearing, but base.Dispose still runs on every call.
      if (!this.disposed)
      {
        this._formsSessionData = null;
        this._formsSessionCache = null;
        this._logger = null;
        this.disposed = true;
      }

      base.Dispose(disposing);
    }

    #endregion Ctor, Dispose

    #region IRuntimeService Members

    /// <summary>
    /// The find helpers call back into FindItems with a type reference to search for parent types,
    /// so that search goes through this dispatch and through any override of it.
    /// </summary>
    public override FindItemsResult FindItems(QueryItemOptions options)
    {
      if (this.disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      if (options == null)
      {
        throw new ArgumentNullException(nameof(options));
      }

      // A missing item is reported with ObjectNullException naming the options path, not with
      // ArgumentNullException.
      TypedItemRefBase itemRef = options.Item;

      if (itemRef == null)
      {
        throw new ObjectNullException("options.Item");
      }

      // Currently, only support select mode this::this
      if (options.SelectionMode == QueryItemSelectionMode.This)
      {
        // Only This selection mode on a property, method or complex type reference produces
        // results; every other combination returns an empty result instead of throwing.
        switch (itemRef.ItemType)
        {
          case ItemTypes.Property:
            return new FindItemsResult(this.FindProperties(options));
          case ItemTypes.Method:
            return new FindItemsResult(this.FindMethods(options));
          case ItemTypes.ComplexType:
            return new FindItemsResult(this.FindComplexTypes(options));
          default:
            break;
        }
      }

      return new FindItemsResult(Enumerable.Empty<TypedItemRefBase>());
    }

    public override GetItemResult GetItem(GetItemOptions options)
    {
      if (this.disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      if (options == null)
      {
        throw new ArgumentNullException(nameof(options));
      }

      // An unrecognized item type falls through to an empty GetItemResult that carries no result
      // object.
      switch (options.Item.ItemType)
      {
        case ItemTypes.Property:
          return this.GetProperty(options);
        case ItemTypes.Method:
          return this.GetMethod(options);
        case ItemTypes.ComplexType:
          return this.GetComplexTypeInternal(options);
      }

      return new GetItemResult();
    }

    public override void Deploy(IDeploymentContext context)
    {
      if (this.disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      if (context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }

      // Deployment is never performed here: the context always receives a failed result wrapping a
      // NotSupportedException.
      context.Result = new DeploymentResult(DeploymentResultStatus.Failed, Resources.DeploymentResultContextNotDeployable, new NotSupportedException());
    }

    private GetItemResult GetComplexTypeInternal(GetItemOptions options)
    {
      if (this.disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      if (options == null)
      {
        throw new ArgumentNullException(nameof(options));
      }

      // The cast throws InvalidCastException for a reference that is not a TypeRef, so the null
      // check only covers a null item.
      TypeRef typeRef = (TypeRef)options.Item;
      if (typeRef == null)
      {
        throw new ObjectNullException("typeRef");
      }

      GetItemResult result = null;

      TypeRef nestedComplexTypeRootItem = null;
      // Check to see if type ref's namespace is formal and
      // if so, verify that this is complex type sub - refrence
      if (this.IsNestedComplexTypeGetItem(typeRef))
      {
        nestedComplexTypeRootItem = this.GetNestedComplexTypeRootItem(typeRef);
        // A null root leaves result null, and the checks below treat that as nothing found.
        ComplexType nestedComplexTypeRoot = (ComplexType)this.GetItem(GetItemOptions.CreateInclude(nestedComplexTypeRootItem, GetOptionFlags.IncludeMembers | GetOptionFlags.IncludeStateProperties | GetOptionFlags.IncludeStateMethods | options.IncludeFlags)).Result;
        if (nestedComplexTypeRoot != null)
        {
          result = new GetItemResult(nestedComplexTypeRoot.Members.FindItems<ComplexType>(x => x.Name == typeRef.Name && x.Namespace == typeRef.Namespace).FirstOrDefault());
        }
      }
      else
      {
        // Plain types go to GetComplexType, which returns an empty result in this class and is the
        // hook that subclasses implement.
        result = this.GetComplexType(options, false);
      }

      // Handle definition
      if (result != null && result.Result<ComplexType>() != null && result.Result<ComplexType>().Flags.Contains(ComplexTypeFlags.Runtime) && options.Contains(GetOptionFlags.IncludeDefinition))
      {
        // The using block disposes the definition stream once it has been hashed.
        using (Stream itemDefinitionStream = this.GetItemDefinition(result.Result<ComplexType>().GetReference()))
        {
          if (itemDefinitionStream != null)
          {
            result.Result<ComplexType>().Definition = this.GenerateComplexTypeDefinition(result.Result<ComplexType>(), itemDefinitionStream);
          }
        }
      }

      // Handle HostVersion
      if (result != null && result.Result<ComplexType>() != null && result.Result<ComplexType>().Flags.Contains(ComplexTypeFlags.Runtime) && result.Result<ComplexType>().HostVersion == null)
      {
        result.Result<ComplexType>().HostVersion = this.GetHostVersion();
      }

      return result;
    }

    internal virtual FileItem GenerateComplexTypeDefinition(ComplexType ct, Stream stream)
    {
      if (this.disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      if (ct == null)
      {
        throw new ArgumentNullException(nameof(ct));
      }

      if (stream == null)
      {
        throw new ArgumentNullException(nameof(stream));
      }

      // The file item is named after the type. Its namespace nests the type name under the type's
      // namespace and then adds a FileDefinitions segment, and the SHA of the stream content
      // identifies the definition.
      return new FileItem(ct.Name, new FormalNamespace(new FormalNamespace(ct.Namespace, ct.Name), "FileDefinitions").ToString(), SHACalculator.ComputeSHA(stream));
    }

    /// <summary>
    /// Builds TypeRef for root complex type of nested complex type.
    /// </summary>
    /// <param name="typeRef"></param>
    /// <returns></returns>
    internal virtual TypeRef GetNestedComplexTypeRootItem(TypeRef typeRef)
    {
      if (this.disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      if (typeRef == null)
      {
        throw new ArgumentNullException(nameof(typeRef));
      }

      // With an object name present, that name plus the root namespace identify the containing
      // root type. Otherwise the reference is returned unchanged and treated as its own root.
      FormalNamespace formalNs = FormalNamespace.Parse(typeRef.Namespace);
      if (!string.IsNullOrEmpty(formalNs.ObjectName))
      {
        return new TypeRef(formalNs.ObjectName, formalNs.RootNamespace, (TypeRef)null);
      }

      return typeRef;
    }

    internal virtual bool IsNestedComplexTypeGetItem(TypeRef typeRef)
    {
      if (this.disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      if (typeRef == null)
      {
        throw new ArgumentNullException(nameof(typeRef));
      }

      // This uses the same test as GetNestedComplexTypeRootItem, so the two always agree on which
      // references count as nested.
      if (!string.IsNullOrEmpty(FormalNamespace.Parse(typeRef.Namespace).ObjectName))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// This is an iterator, so the disposed check, the cast and all lookups run only when the
    /// caller starts enumerating, not when the method is called.
    /// </summary>
    internal virtual IEnumerable<TypedItemRefBase> FindProperties(QueryItemOptions options)
    {
      if (this.disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      PropertyRef itemRef = (PropertyRef)options.Item;
      if (itemRef == null)
      {
        throw new ArgumentNullException("propertyRef");
      }

      // The wildcard context stays open for as long as the enumeration is in progress. It closes
      // when the caller finishes or disposes the enumerator.
      using (Wildcard.OpenContext(WildcardOptions.Default))
      {
        FormalNamespace parentDef = FormalNamespace.Parse(itemRef.Namespace);
        // A missing object name or root namespace becomes "*". A property reference whose
        // namespace has neither part therefore searches every type the service can find.
        TypeRef fns = new TypeRef(!string.IsNullOrEmpty(parentDef.ObjectName) ? parentDef.ObjectName : "*", !string.IsNullOrEmpty(parentDef.RootNamespace) ? parentDef.RootNamespace : "*", new TypeRef("*", "*"));

        foreach (TypeRef typeRef in this.FindItems(QueryItemOptions.Create(fns)).Result.Cast<TypeRef>())
        {
          // A found type that does not load as a complex type aborts the whole enumeration here,
          // whereas FindComplexTypes skips such types instead.
          ComplexType complexType = this.GetItem(GetItemOptions.CreateInclude(typeRef, GetOptionFlags.IncludeMembers | GetOptionFlags.IncludeProperties | GetOptionFlags.IncludeStateProperties)).Result as ComplexType;

          if (complexType == null)
          {
            throw new InvalidOperationException("complexItem");
          }

          IEnumerable<Property> defaultValues = complexType.FindMembers<Property>(itemRef.Name, itemRef.Namespace);

          foreach (Property defaultValue in defaultValues)
          {
            // Every candidate property must hold a value reference; one that does not stops the
            // enumeration with InvalidOperationException.
            ValueRef defaultValueRef = defaultValue.Value.GetValueRefFromReference();
            if (defaultValueRef == null)
            {
              throw new InvalidOperationException("defaultValue");
            }

            ValueRef valueRef = itemRef.Value.GetValueRefFromReference();

            // With no value in the query the pattern is "*", so every property with a matching
            // name passes. A property whose value is null is compared as the empty string.
            Wildcard expectedValue = Wildcard.Create(valueRef != null && valueRef.Value != null ? valueRef.Value.ToString() : "*");

            if (!expectedValue.IsMatch(defaultValueRef.Value != null ? defaultValueRef.Value.ToString() : string.Empty))
            {
              continue;
            }

            yield return defaultValue.GetReference();
          }
        }
      }
    }

    internal virtual IEnumerable<TypedItemRefBase> FindMethods(QueryItemOptions options)
    {
      if (this.disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      // Unlike its sibling find helpers, FindMethods collects eagerly into a list, so errors
      // surface when it is called and not during enumeration.
      MethodRef itemRef = (MethodRef)options.Item;
      List<TypedItemRefBase> results = new List<TypedItemRefBase>();
      using (Wildcard.OpenContext(WildcardOptions.Default))
      {
        FormalNamespace parentDef = FormalNamespace.Parse(itemRef.Namespace);
        TypeRef fns = new TypeRef(!string.IsNullOrEmpty(parentDef.ObjectName) ? parentDef.ObjectName : "*", !string.IsNullOrEmpty(parentDef.RootNamespace) ? parentDef.RootNamespace : "*", new TypeRef("*", "*"));

        foreach (TypeRef reference in this.FindItems(QueryItemOptions.Create(fns)).Result.Cast<TypeRef>())
        {
          // A missing or non-complex type throws ObjectNullException here, unlike the
          // InvalidOperationException used by FindProperties.
          ComplexType complexItem = this.GetItem(GetItemOptions.CreateInclude(reference, GetOptionFlags.IncludeMembers | GetOptionFlags.IncludeMethods | GetOptionFlags.IncludeStateMethods)).Result as ComplexType;
          if (complexItem == null)
          {
            throw new ObjectNullException("complexItem");
          }

          // Methods from every complex type matched by the namespace search are collected. A
          // method is skipped when only one of the query and the method has a return type.
          results.AddRange(complexItem.FindMembers<Method>(itemRef.Name, itemRef.Namespace)
            .Where(m => (m.ReturnType == null && itemRef.ReturnType == null) ||
                        (m.ReturnType != null && itemRef.ReturnType != null &&
                         Wildcard.Create(itemRef.ReturnType.Name).IsMatch(m.ReturnType.Name) &&
                         Wildcard.Create(itemRef.ReturnType.Namespace).IsMatch(m.ReturnType.Namespace)))
            .Select(m => (TypedItemRefBase)m.GetReference()));
        }
      }

      return results;
    }

    /// <summary>
    /// Finds complex types and iterates through recursive lookups to find nested complex types.
    /// </summary>
    /// <param name="options"></param>
    /// <returns></returns>
    internal virtual IEnumerable<TypedItemRefBase> FindComplexTypes(QueryItemOptions options)
    {
      if (this.disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      // This iterator defers execution in the same way, including the disposed check and the cast
      // of the item.
      TypeRef itemRef = (TypeRef)options.Item;
      if (itemRef == null)
      {
        throw new ArgumentNullException(nameof(itemRef));
      }

      FormalNamespace parentDef = FormalNamespace.Parse(itemRef.Namespace);
      TypeRef fns = new TypeRef(!string.IsNullOrEmpty(parentDef.ObjectName) ? parentDef.ObjectName : "*", !string.IsNullOrEmpty(parentDef.RootNamespace) ? parentDef.RootNamespace : "*", new TypeRef("*", "*"));

      foreach (TypeRef typeRef in this.FindItems(QueryItemOptions.Create(fns)).Result.Cast<TypeRef>())
      {
        // This is not the best way to do this, but I want to leave the types of find items untouched.
        ComplexType complexType = this.QueryContext.GetItem(GetItemOptions.CreateInclude(typeRef, GetOptionFlags.IncludeMembers)).Result as ComplexType;
        if (complexType == null)
        {
          continue;
        }

        // now only return the members of the found types
        foreach (ComplexType nestedtype in complexType.FindMembers<ComplexType>(itemRef.Name, itemRef.Namespace))
        {
          yield return nestedtype.GetReference();
        }
      }
    }

    internal virtual GetItemResult GetProperty(GetItemOptions options)
    {
      if (this.disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      PropertyRef itemRef = (PropertyRef)options.Item;
      // The parent type is loaded through the query context; if it is not a complex type, the
      // method returns null rather than an empty GetItemResult.
      ComplexType ctype = this.QueryContext.GetItem(GetItemOptions.CreateInclude(itemRef.FindParentTargetOfType<TypeRef>(), GetOptionFlags.IncludeMembers | GetOptionFlags.IncludeProperties | GetOptionFlags.IncludeStateProperties)).Result as ComplexType;
      if (ctype == null)
      {
        return null;
      }

      // The Guid comparison is used only when the reference declares a Guid return type and
      // carries a value. Two properties with the same name are then told apart by the Guid stored
      // in their value.
      bool doGuidValueCompare = itemRef.ReturnType != null && itemRef.ReturnType.DataType == DataType.Guid && itemRef.Value != null;

      // Names match case-insensitively, and the first qualifying property wins. In Guid mode, a
      // property counts only if its value is a ValueRef whose string form equals the reference's
      // Guid string.
      return new GetItemResult(ctype.Members.OfType<Property>()
             .Where(p => string.Compare(p.Name, itemRef.Name, true) == 0)
             .Where(p => doGuidValueCompare ? p.Value is ValueRef : true)
             .Where(p => doGuidValueCompare ? string.Compare(((ValueRef)p.Value).Value?.ToString(), itemRef.GetValue<Guid>().ToString()) == 0 : true)
             .FirstOrDefault());
    }

    internal virtual GetItemResult GetMethod(GetItemOptions options)
    {
      if (this.disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      MethodRef itemRef = (MethodRef)options.Item;
      // The parent type is loaded with methods and state methods so that members defined by state
      // are also found.
      ComplexType ctype = this.QueryContext.GetItem(GetItemOptions.CreateInclude(itemRef.FindParentTargetOfType<TypeRef>(), GetOptionFlags.IncludeMembers | GetOptionFlags.IncludeMethods | GetOptionFlags.IncludeStateMethods)).Result as ComplexType;
      if (ctype == null)
      {
        return null;
      }

      // Methods are matched by case-insensitive name alone, with no check of return type or
      // parameters. Methods sharing a name therefore resolve to the first one in member order.
      return new GetItemResult(ctype.Members
             .Where(m => m as Method != null && string.Compare(m.Name, itemRef.Name, true) == 0)
             .Select(m => m as Method)
             .FirstOrDefault());
    }

    internal virtual GetItemResult GetComplexType(GetItemOptions options, bool includeReferenceInfo)
    {
      if (this.disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      // The flag chooses the result type. GetReferenceInfo passes true and depends on getting a
      // GetItemResultWithReferenceInfo back.
      if (!includeReferenceInfo)
      {
        return new GetItemResult();
      }

      return new GetItemResultWithReferenceInfo();
    }

    internal virtual void OnCompare(IComparisonContext context)
    {
      return;
    }

    internal virtual void OnValidate(IValidationContext context)
    {
      return;
    }

    /// <summary>
    /// The base implementation upgrades nothing, so Upgrade returns false unless a subclass
    /// overrides this.
    /// </summary>
    internal virtual bool UpgradeComplexType(ComplexType ct)
    {
      if (this.disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      return false;
    }

    #endregion IRuntimeService Members

    #region Serenity methods

    internal void WriteToFile(IXmlSerializableObject context, string name)
    {
      if (context == null)
      {
        throw new ArgumentNullException("context");
      }

      if (string.IsNullOrEmpty(name))
      {
        throw new ArgumentNullException("name");
      }

      // Writing is off unless the setting exists and parses as a boolean true; a missing or
      // unparsable value leaves it off.
      bool doWrite = false;

      if (ConfigurationManager.AppSettings["PDFormsWriteDefinitionToFile"] != null && bool.TryParse(ConfigurationManager.AppSettings["PDFormsWriteDefinitionToFile"], out bool parsedValue))
      {
        doWrite = parsedValue;
      }

      if (doWrite)
      {
        // Every exception is swallowed, including malformed XML from ToXml and file system errors,
        // so a failed write never reaches the caller.
        try
        {
          string xml = context.ToXml();
          if (!string.IsNullOrEmpty(xml))
          {
            string dirPath = ConfigurationManager.AppSettings["PDFormsWriteDefinitionToFilePath"];
            // If no directory setting is configured, the write falls back to a fixed directory,
            // which is created when absent.
            if (string.IsNullOrEmpty(dirPath))
            {
              dirPath = @"C:\SourceCode.Runtime.Services.Forms";
            }

            if (!Directory.Exists(dirPath))
            {
              Directory.CreateDirectory(dirPath);
            }

            // The file is named name[timestamp].xml, with four fractional-second digits. Two
            // writes for the same name within the same ten-thousandth of a second target the same
            // file, and the later one overwrites the earlier.
            string filePath = $@"{Path.Combine(dirPath, string.Format("{0}[{1}].xml", name, DateTime.Now.ToString("yyyyMMddHHmmssffff")))}";

            // The XML is parsed and re-serialized before writing, so the file is indented and the
            // content must be well-formed.
            File.WriteAllText(filePath, XDocument.Parse(xml).ToString());
          }
        }
        catch
        {
        }
      }
    }

    internal Version GetHostVersion()
    {
      // When QueryContext is null, the null-conditional operator short-circuits the whole chain to
      // null, and the check below then throws.
      PropertyRef environmentVersionProperty = this.QueryContext?.FindItems(QueryItemOptions.Create(Constants.VersionPropertyRef)).Result.Cast<PropertyRef>().FirstOrDefault();

      if (environmentVersionProperty == null)
      {
        throw new ObjectNullException("environmentVersionProperty");
      }

      ValueRef environmentVersionPropertyValue = environmentVersionProperty.GetValueRefFromReference();
      if ((environmentVersionPropertyValue == null) || (environmentVersionPropertyValue.Value == null))
      {
        throw new ObjectNullException("environmentVersionPropertyValue");
      }

      // The stored value must be in version form with at least major and minor parts, or the
      // Version constructor throws.
      return new Version(environmentVersionPropertyValue.Value.ToString());
    }

    #endregion Serenity methods

    #region ISupportCacheExpiry Members

    /// <summary>
    /// Expire all cached item results.
    /// </summary>
    public virtual void ExpireAll()
    {
      // Nothing is cached in this class, so expiry has nothing to clear.
      return;
    }

    /// <summary>
    /// Expire cached item results for the specified item.
    /// </summary>
    /// <param name="item">The item.</param>
    public virtual void ExpireItem(ITypedItem item)
    {
      return;
    }

    #endregion ISupportCacheExpiry Members

    #region ISupportValidation Members

    public void Validate(IValidationContext context)
    {
      if (this.disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      if (context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }

      // Validation and comparison only guard their arguments and then hand off to the internal
      // hooks, which do nothing unless overridden.
      this.OnValidate(context);
    }

    #endregion

    #region ISupportComparison Members

    public void Compare(IComparisonContext context)
    {
      if (this.disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      if (context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }

      this.OnCompare(context);
    }

    #endregion

    #region IUpgradeableRuntimeService Members

    public bool Upgrade(UpgradeItemOptions upgradeOptions)
    {
      if (this.disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      if (upgradeOptions == null)
      {
        throw new ArgumentNullException(nameof(upgradeOptions));
      }

      // Items that are not complex types return false without reaching UpgradeComplexType.
      ComplexType ct = upgradeOptions.Item as ComplexType;

      return ct != null && this.UpgradeComplexType(ct);
    }

    #endregion IUpgradeableRuntimeService Members

    #region ISupportReferenceInfo Members

    public void GetReferenceInfo(IReferenceInfoContext context)
    {
      if (this.disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      if (context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }

      // Source is the old complexType passed to the complexType using this context
      // SourceOwner is the complexType containing the changed information
      if (context.Options != null && context.Options.QueryResult != null && context.Options.QueryResult.SourceOwner != null && context.Options.QueryResult.Source != null)
      {
        TypedItemRefBase ownerRef = null;
        // The owner may arrive as a complex type or as a reference; any other kind leaves ownerRef
        // null and ends the lookup.
        if (context.Options.QueryResult.SourceOwner is ComplexType)
        {
          ownerRef = ((ComplexType)context.Options.QueryResult.SourceOwner).GetReference();
        }
        else if (context.Options.QueryResult.SourceOwner is TypedItemRefBase)
        {
          ownerRef = (TypedItemRefBase)context.Options.QueryResult.SourceOwner;
        }

        RefBase sourceRef = null;
        if (context.Options.QueryResult.Source is RefBase)
        {
          sourceRef = (RefBase)context.Options.QueryResult.Source;
        }
        else if (context.Options.QueryResult.Source is ComplexType)
        {
          sourceRef = ((ComplexType)context.Options.QueryResult.Source).GetReference();
        }

        if (ownerRef != null && sourceRef != null)
        {
          // GetComplexType is asked for reference info explicitly. In this class it returns an
          // empty GetItemResultWithReferenceInfo, so a subclass must fill in the actual
          // references.
          GetItemResult result = this.GetComplexType(GetItemOptions.CreateInclude(ownerRef, GetOptionFlags.IncludeMembers | GetOptionFlags.IncludeStateProperties | GetOptionFlags.IncludeStateMethods | GetOptionFlags.IncludeReferenceInfo), true);
          if (result != null && result is GetItemResultWithReferenceInfo)
          {
            // If the result is not IDisposable, the as cast yields null and the using block simply
            // disposes nothing.
            using (result as IDisposable)
            {
              IEnumerable<Tuple<ITypedItem, string>> refInfos = ((GetItemResultWithReferenceInfo)result).GetReferenceInfoForReference(sourceRef);
              if (refInfos != null)
              {
                foreach (Tuple<ITypedItem, string> refInfo in refInfos)
                {
                  TypedItemRefBase ri = null;

                  // Each reference holder is reduced to a reference; holders that are neither
                  // complex types nor references are dropped without a result.
                  if (refInfo.Item1 is ComplexType)
                  {
                    ri = ((ComplexType)refInfo.Item1).GetReference();
                  }
                  else if (refInfo.Item1 is TypedItemRefBase)
                  {
                    ri = (TypedItemRefBase)refInfo.Item1;
                  }

                  string msg = refInfo.Item2;

                  if (ri != null)
                  {
                    // Each surviving reference becomes an information-level result under the
                    // reference information code, carrying the message supplied with it.
                    context.Results.Add(new ValidationResult(ri, FormsValidationCodes.ReferenceInformation, msg, ValidationResultType.Information));
                  }
                }
              }
            }
          }
        }
      }
    }

    #endregion

  }
}
