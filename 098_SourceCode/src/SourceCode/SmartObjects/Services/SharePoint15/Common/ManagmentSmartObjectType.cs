namespace SourceCode.SmartObjects.Services.SharePoint15.Common
{
  /// <summary>
  /// Defines the types of Management SmartObjects.
  /// </summary>
  public enum ManagmentSmartObjectType
  {
    /// <summary>
    /// Specifies the K2 Application type.
    /// </summary>
    K2Application,

    /// <summary>
    /// Specifies the event type.
    /// </summary>
    Event,

    /// <summary>
    /// Specifies the group type.
    /// </summary>
    Group,

    /// <summary>
    /// Specifies the library type.
    /// </summary>
    Library,

    /// <summary>
    /// Specifies the list type.
    /// </summary>
    List,

    /// <summary>
    /// Specifies the list template type.
    /// </summary>
    ListTemplate,

    /// <summary>
    /// Specifies the recycle bin type.
    /// </summary>
    RecycleBin,

    /// <summary>
    /// Specifies the role type.
    /// </summary>
    Role,

    /// <summary>
    /// Specifies the site type.
    /// </summary>
    Site,

    /// <summary>
    /// Specifies the site collection type.
    /// </summary>
    SiteCollection,

    /// <summary>
    /// Specifies the site template type.
    /// </summary>
    SiteTemplate,

    /// <summary>
    /// Specifies the user type.
    /// </summary>
    User
  }
}
