namespace SourceCode.Configuration
{
  using System;
  using System.Configuration;
  using System.Reflection;
  using System.IO;

  /// <summary>
  /// Provides the base functionality for plugin, view, property wizard and wizard configuration elements.
  /// </summary>
  public abstract class TypeElementBase : NamedElement
  {
    /// <summary>
    /// Cached lookup. It is cleared, with the licence cache, whenever Type or Assembly is set.
    /// </summary>
    private Type _reflectedType;

    /// <summary>
    /// Initializes a new instance of the TypeElementBase class.
    /// </summary>
    public TypeElementBase() : base()
    {
    }

    /// <summary>
    /// Initializes a new instance of the TypeElementBase class using the specified parameters.
    /// </summary>
    /// <param name="name">The name of the element.</param>
    /// <param name="type">The fully qualified name of the view type.</param>
    /// <param name="assembly">The name of fully qualifed path to the assembly.</param>
    public TypeElementBase(string name, string type, string assembly) : base(name)
    {
      this.Type = type;
      this.Assembly = assembly;
    }

    /// <summary>
    /// Gets the reflected type for the TypeElementBase.
    /// </summary>
    /// <returns>The reflected type the current TypeElementBase case be used to create instances of.</returns>
    public Type GetReflectedType()
    {
      if (_reflectedType == null)
      {
        Assembly assemblyReference = null;
        // A rooted path loads that file; a relative value is resolved as an assembly name.
        if (Path.IsPathRooted(this.Assembly))
        {
          assemblyReference = System.Reflection.Assembly.LoadFrom(this.Assembly);
        }
        else
        {
          assemblyReference = System.Reflection.Assembly.Load(this.Assembly);
        }

        if (assemblyReference != null)
        {
          // This GetType overload returns null for an unknown type name, so the method returns
          // null. Assembly load failures throw.
          _reflectedType = assemblyReference.GetType(this.Type);
        }
      }

      return _reflectedType;
    }

    #region Properties

    /// <summary>
    /// Gets or sets the fully qualified name of the type that defines the view.
    /// </summary>
    [ConfigurationProperty("type", IsRequired = true)]
    public string Type
    {
      get
      {
        return (string)this["type"];
      }
      set
      {
        this["type"] = value;
        // Changing the type makes the cached type and licence result stale.
        ResetCache();
      }
    }

    private void ResetCache()
    {
      _reflectedType = null;
      // -1 means not yet checked.
      _licensed = -1;
    }

    /// <summary>
    /// Gets or sets the assembly that is described as a fuly qualified path.
    /// </summary>
    [ConfigurationProperty("assembly", IsRequired = true)]
    public string Assembly
    {
      get
      {
        return (string)this["assembly"];
      }
      set
      {
        this["assembly"] = value;
        ResetCache();
      }
    }
    #endregion
    #region Overrides
    /// <summary>
    /// Creates an instance of the type described by this instance.
    /// </summary>
    /// <returns>The created instance, or null if the type cannot be found.</returns>
    public virtual object CreateInstance()
    {
      Type type = this.GetReflectedType();

      if (type != null)
      {
        // Throws K2LicenseException before construction when the type is not licensed. An
        // unlicensed type is never instantiated here.
        this.HasValidLicense(true);
        return Activator.CreateInstance(type);
      }

      return null;
    }

    /// <summary>
    /// Tri-state cache: -1 unknown, 1 licensed, 0 not licensed.
    /// </summary>
    short _licensed = -1;
    public bool Licensed
    {
      get
      {
        if (_licensed == -1)
        {
          // The check is done once and then cached until Type or Assembly changes. A licence
          // change after that is not seen.
          _licensed = this.HasValidLicense(false) ? (short)1 : (short)0;
        }

        if (_licensed != 1)
          return false;
        else
          return true;
      }
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Display name for licence errors. It falls back to the type name if the attribute is absent
    /// or reading it fails.
    /// </summary>
    private string GetDisplayName(Type type)
    {
      try
      {
        // check for display name
        object[] attributes = type.GetCustomAttributes(typeof(SourceCode.Framework.DisplayNameAttribute), true);
        SourceCode.Framework.DisplayNameAttribute displayNameAttr = null;

        if (attributes.Length > 0)
          displayNameAttr = attributes[0] as SourceCode.Framework.DisplayNameAttribute;

        if (displayNameAttr != null)
        {
          return displayNameAttr.DisplayName;
        }
        else
        {
          return type.Name;
        }
      }
      catch
      {
        return type.Name;
      }
    }

    /// <summary>
    /// Validates the licensing of an instance, throwing predefined errors where needed
    /// </summary>
    /// <returns>Returns true if valid license; otherwise false, or throws when throwError is set.</returns>
    private bool HasValidLicense(bool throwError)
    {
      // Types without a ConfigurationNameAttribute, or with an unhandled component type, count as
      // licensed.
      bool result = true;
      Type type = this.GetReflectedType();

      if (type != null)
      {
        // Only the attribute declared on the type itself decides the licence check; inherited
        // attributes are ignored.
        object[] attributes = type.GetCustomAttributes(typeof(SourceCode.Configuration.ConfigurationNameAttribute), false);

        if (attributes.Length > 0)
        {
          SourceCode.Configuration.ConfigurationNameAttribute configAttr = attributes[0] as SourceCode.Configuration.ConfigurationNameAttribute;

          if (configAttr != null)
          {
            switch (configAttr.ComponentType)
            {
              case SourceCode.Configuration.LicensedComponentType.Wizard:
                result = SourceCode.Framework.K2LicenseProvider.IsWizardEnabled(configAttr.Name);
                if (!result && throwError)
                {
                  // The message is filled with the display name, the current product name in lower
                  // case, and the current environment name.
                  throw new SourceCode.Framework.K2LicenseException(string.Format(System.Globalization.CultureInfo.CurrentCulture, SourceCode.Framework.Resources.ErrorWizardNotLicensed,
                    GetDisplayName(type),
                    Enum.GetName(typeof(SourceCode.Framework.LicensedProducts), SourceCode.Framework.K2LicenseProvider.CurrentProduct).ToLower(System.Globalization.CultureInfo.CurrentCulture),
                    Enum.GetName(typeof(SourceCode.Framework.LicensedEnvironments), SourceCode.Framework.K2LicenseProvider.CurrentEnvironment)));
                }
                break;
              case SourceCode.Configuration.LicensedComponentType.PropertyWizard:
                result = SourceCode.Framework.K2LicenseProvider.IsPropertyWizardEnabled(configAttr.Name);
                if (!result && throwError)
                {
                  throw new SourceCode.Framework.K2LicenseException(string.Format(System.Globalization.CultureInfo.CurrentCulture, SourceCode.Framework.Resources.ErrorPropertyWizardNotLicensed,
                    GetDisplayName(type),
                    Enum.GetName(typeof(SourceCode.Framework.LicensedProducts), SourceCode.Framework.K2LicenseProvider.CurrentProduct).ToLower(System.Globalization.CultureInfo.CurrentCulture),
                Enum.GetName(typeof(SourceCode.Framework.LicensedEnvironments), SourceCode.Framework.K2LicenseProvider.CurrentEnvironment)));
                }
                break;
              case SourceCode.Configuration.LicensedComponentType.Plugin:
                result = SourceCode.Framework.K2LicenseProvider.IsPluginEnabled(configAttr.Name);
                if (!result && throwError)
                {
                  throw new SourceCode.Framework.K2LicenseException(string.Format(System.Globalization.CultureInfo.CurrentCulture, SourceCode.Framework.Resources.ErrorPluginNotLicensed,
                    GetDisplayName(type),
                    Enum.GetName(typeof(SourceCode.Framework.LicensedProducts), SourceCode.Framework.K2LicenseProvider.CurrentProduct).ToLower(System.Globalization.CultureInfo.CurrentCulture),
                    Enum.GetName(typeof(SourceCode.Framework.LicensedEnvironments), SourceCode.Framework.K2LicenseProvider.CurrentEnvironment)));
                }
                break;
            }
          }
        }
      }

      return result;
    }
    #endregion
  }
}
