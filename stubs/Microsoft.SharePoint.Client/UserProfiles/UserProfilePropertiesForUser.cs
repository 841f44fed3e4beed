// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
namespace Microsoft.SharePoint.Client.UserProfiles
{
    /// <summary>
    /// A request for some profile properties of one account
    /// (SP.UserProfiles.UserProfilePropertiesForUser).
    /// </summary>
    public class UserProfilePropertiesForUser : ClientObject
    {
        public UserProfilePropertiesForUser(ClientContext context, string accountName, string[] propertyNames)
            : base(context, new ObjectPathConstructor(context, "SP.UserProfiles.UserProfilePropertiesForUser", new object[] { accountName, propertyNames }))
        {
        }

        internal UserProfilePropertiesForUser(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath)
        {
        }

        public string AccountName => GetProperty<string>("AccountName");
        public string[] PropertyNames => GetProperty<string[]>("PropertyNames");
    }
}
