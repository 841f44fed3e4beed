/*
 * Holds the inputs for a test run as public fields: method names, query metadata, a user's name,
 * password and language, a destination number, and a flag to skip credentials, which starts false.
 */
namespace SourceCode.ServiceObjectModel.Developer.Designer
{
    public class TestCockpitCredentials
    {
        public string[] Methodnames;
        public SourceCode.ServiceObjectModel.Core.Metadata.QueryInformation QueryInformation;
        public string UserName;
        public string UserPassword;
        public string UserLanguage;
        public bool WithoutCredentials = false;
        public int DestinationId;
    }
}
