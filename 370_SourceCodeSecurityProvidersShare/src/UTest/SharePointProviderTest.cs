/*
 * Unit test that reads the group provider's exclusion section from the test's application
 * configuration and checks one exclusion value against an expected string.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Configuration;
using System.Security.Cryptography;

namespace SourceCode.Security.Providers.SharePoint.UTest
{
    /// <summary>
    /// Summary description for SharePointProvider
    /// </summary>
    [TestClass]
    public class SharePointProviderTest
    {    
        public SharePointProviderTest()
        {
        }          
        
        /// <summary>
        /// Verify that the configuration <exclusions> have been read in correctly.
        /// </summary>
        [TestMethod]
        public void ValidateExclusionConfigPassTest()
        {
            // If the section is missing, GetSection returns null, so the later Exclusions access
            // throws and fails the test.
            GroupProviderConfigurationExclusionSection section = (GroupProviderConfigurationExclusionSection)ConfigurationManager.GetSection("sourcecode.sharepoint.groupProvider");

            string expectedValue = "i:0#.w|exampledomain\\administrator";
            // Index 2 is the third exclusion entry.
            string value = section.Exclusions[2].Value;

            Assert.AreEqual(expectedValue, value);
        }
    }
}
