namespace SourceCode.Forms.Management
{
  using System;
  using System.Runtime.Serialization;
  using System.Runtime.Serialization.Formatters;
  using System.Security.Permissions;

  using System.Collections.ObjectModel;
  using System.Diagnostics;

  /// <summary>
  /// Represents an exception where a StyleProfile could not be located on the server.
  /// </summary>
  [Serializable]
  public class StyleProfilesNotFoundException : FormsManagementException
  {
    /// <summary>
    /// Filled by the guid and name constructors. It stays null for the other constructors until
    /// StyleProfiles is read.
    /// </summary>
    private Collection<StyleProfileInfo> _StyleProfiles;

    /// <summary>
    /// Initializes a new instance of the StyleProfilesNotFoundException class.
    /// </summary>
    /// <param name="StyleProfileGuids">The StyleProfile guids.</param>
    public StyleProfilesNotFoundException(Guid[] StyleProfileGuids)
      : base(SR.GetString(SR.ErrorStyleProfilesNotFound))
    {
      // The array must not be null, because foreach over a null array throws
      // NullReferenceException. An empty array leaves an empty list. Only guids are known here, so
      // each entry's Name is null.
      foreach (Guid guid in StyleProfileGuids)
      {
        StyleProfiles.Add(new StyleProfileInfo(guid, null));
      }
    }
    /// <summary>
    /// Initializes a new instance of the StyleProfilesNotFoundException class.
    /// </summary>
    /// <param name="StyleProfileNames">A list of StyleProfile names.</param>
    public StyleProfilesNotFoundException(string[] StyleProfileNames)
      : base(SR.GetString(SR.ErrorStyleProfilesNotFound))
    {
      foreach (string name in StyleProfileNames)
      {
        // Only names are known here, so each entry's Guid is Guid.Empty. Readers must not look up
        // a profile by Guid for entries made this way. A null array throws NullReferenceException.
        StyleProfiles.Add(new StyleProfileInfo(Guid.Empty, name));
      }
    }

    /// <summary>
    /// Initializes a new instance of the StyleProfilesNotFoundException class.
    /// </summary>
    public StyleProfilesNotFoundException()
      : base(SR.GetString(SR.ErrorStyleProfilesNotFound))
    {
    }
    /// <summary>
    /// Initializes a new instance of the StyleProfilesNotFoundException class that contains an inner exception.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="inner">The inner exception.</param>
    public StyleProfilesNotFoundException(string message, Exception inner)
      : base(message, inner)
    {
    }

    /// <summary>
    /// Initializes a new instance of the StyleProfilesNotFoundException class.
    /// </summary>
    /// <param name="info">The data for serializing or deserializing the object.</param>
    /// <param name="context">Describes the source and destination of the object.</param>
    protected StyleProfilesNotFoundException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // The key must match the one written in GetObjectData, and GetValue throws
      // SerializationException if it is missing. Entries keep whichever of Guid or Name was left
      // unset.
      _StyleProfiles = (Collection<StyleProfileInfo>)info.GetValue("StyleProfiles", typeof(Collection<StyleProfileInfo>));
    }

    /// <summary>
    /// Populates a SerializationInfo object with the data needed to serialize the target object.
    /// </summary>
    /// <param name="info">The object to populate with data.</param>
    /// <param name="context">The destination for this serialization.</param>
    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      // Goes through the property so that a null field is written as an empty collection. The key
      // must not clash with base class keys, because AddValue rejects duplicates.
      info.AddValue("StyleProfiles", StyleProfiles);
      base.GetObjectData(info, context);
    }

    /// <summary>
    /// Gets the StyleProfiles that could not be located on the server.
    /// </summary>
    public Collection<StyleProfileInfo> StyleProfiles
    {
      get
      {
        // Never returns null. The constructors above rely on this to add entries without a null
        // check.
        if (_StyleProfiles == null)
        {
          _StyleProfiles = new Collection<StyleProfileInfo>();
        }
        return _StyleProfiles;
      }
    }

    /// <summary>
    /// Represents a StyleProfile that could not be found on the server.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{Name} ({Guid})")]
    public class StyleProfileInfo
    {
      /// <summary>
      /// Initializes a new instance of the StyleProfileInfo class.
      /// </summary>
      /// <param name="guid">The guid of the missing StyleProfile.</param>
      /// <param name="name">The name of the missing StyleProfile.</param>
      public StyleProfileInfo(Guid guid, string name)
      {
        Guid = guid;
        Name = name;
      }

      /// <summary>
      /// Gets the Guid of the StyleProfile
      /// </summary>
      public Guid Guid
      {
        get;
        private set;
      }

      /// <summary>
      /// Gets the name of the StyleProfile.
      /// </summary>
      public string Name
      {
        get;
        private set;
      }
    }
  }
}
