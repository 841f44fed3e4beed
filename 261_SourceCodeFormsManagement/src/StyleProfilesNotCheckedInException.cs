namespace SourceCode.Forms.Management
{
  using System;
  using System.Runtime.Serialization;
  using System.Runtime.Serialization.Formatters;
  using System.Security.Permissions;

  using System.Collections.ObjectModel;
  using System.Diagnostics;

  /// <summary>
  /// Style Profile Not Checked In exception.
  /// </summary>
  [Serializable]
  public class StyleProfilesNotCheckedInException : FormsManagementException
  {
    /// <summary>
    /// Stays null until StyleProfiles is first read, so an instance that never lists profiles
    /// allocates no collection.
    /// </summary>
    private Collection<StyleProfileInfo> _StyleProfiles;

    /// <summary>
    /// Initializes a new instance of the StyleProfilesNotCheckedInException class.
    /// </summary>
    public StyleProfilesNotCheckedInException()
      : base(SR.GetString(SR.ErrorStyleProfilesNotCheckedIn))
    {
    }
    /// <summary>
    /// Initializes a new instance of the StyleProfilesNotCheckedInException class that contains the specified inner exception.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="inner">The inner exception.</param>
    public StyleProfilesNotCheckedInException(string message, Exception inner)
      : base(message, inner)
    {
    }

    /// <summary>
    /// Initializes a new instance of the StyleProfilesNotCheckedInException class.
    /// </summary>
    /// <param name="info">The data for serializing or deserializing the object.</param>
    /// <param name="context">Describes the source and destination of the object.</param>
    protected StyleProfilesNotCheckedInException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
      // The key must match the one written in GetObjectData, and GetValue throws
      // SerializationException if it is absent. GetObjectData writes through the property, so a
      // stream produced by this class carries an empty collection, never null.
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
      // Goes through the property so that an unread null field is written as an empty collection.
      // The key must differ from any key the base classes add, because AddValue rejects duplicate
      // names.
      info.AddValue("StyleProfiles", StyleProfiles);
      base.GetObjectData(info, context);
    }

    /// <summary>
    /// Gets the Style Profiles that are not checked in.
    /// </summary>
    public Collection<StyleProfileInfo> StyleProfiles
    {
      get
      {
        // Never returns null, so code that throws this exception can add profiles to the result
        // directly.
        if (_StyleProfiles == null)
        {
          _StyleProfiles = new Collection<StyleProfileInfo>();
        }
        return _StyleProfiles;
      }
    }

    /// <summary>
    /// Represents a StyleProfile
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{Name} ({Guid})")]
    public class StyleProfileInfo
    {
      /// <summary>
      /// Initializes a new instance of the StyleProfileInfo class.
      /// </summary>
      /// <param name="guid"></param>
      /// <param name="name"></param>
      public StyleProfileInfo(Guid guid, string name)
      {
        // This nested type is separate from the same-named types in the other style profile
        // exceptions, so instances cannot be moved between them.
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
      /// Gets the name of the Style Profile
      /// </summary>
      public string Name
      {
        get;
        private set;
      }
    }
  }
}
