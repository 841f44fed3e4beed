/*
 * Maps a display property, a system name paired with a display name, between the
 * management-service type and this record in both directions; each Convert returns null for null
 * and copies the two strings unchanged, so a round trip gives back equal values.
 */
namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Security
{
    public class SecuredByObjectDisplayProperty
    {
        public string SystemName { get; set; }

        public string DisplayName { get; set; }

        internal static SecuredByObjectDisplayProperty Convert(SourceCode.SmartObjects.Services.SmartBox.Management.SecuredByObjectDisplayProperty property)
        {
            if (property == null)
            {
                return null;
            }

            return new SecuredByObjectDisplayProperty
            {
                SystemName = property.SystemName,
                DisplayName = property.DisplayName
            };
        }

        internal static SourceCode.SmartObjects.Services.SmartBox.Management.SecuredByObjectDisplayProperty Convert(SecuredByObjectDisplayProperty property)
        {
            if (property == null)
            {
                return null;
            }

            return new SourceCode.SmartObjects.Services.SmartBox.Management.SecuredByObjectDisplayProperty
            {
                SystemName = property.SystemName,
                DisplayName = property.DisplayName
            };
        }
    }
}
