/*
 * Checks that filing a described list into service folders copes with a root URL ending in a
 * slash. It builds an instance holding one list object and looks for that list under the Lists
 * folder and its title's subfolder.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.ServiceSDKExtensions;
using Xunit;

namespace SourceCode.SmartObjects.Services.SharePoint.Tests
{
    /// <summary>
    /// A described list is filed under its site's folders in the service instance.
    /// </summary>
    public class ServiceFolderTests
    {
        [Fact]
        public void AListOfTheRootWebIsFiled_WhenTheRootUrlEndsWithASlash()
        {
            var instance = new ServiceInstance();
            var list = instance.ServiceObjects.Create(new ServiceObject("Tasks") { Type = "List" });
            list.MetaData.ServiceProperties.Add("RelativeSiteUrl", "/sites/team");
            list.MetaData.ServiceProperties.Add("ListTitle", "Tasks");

            // The root URL ends with a slash while RelativeSiteUrl begins with one, so both sides
            // carry a slash where they meet.
            list.AddToServiceFolder(null, "http://localhost/sites/team/");

            Assert.True(instance.ServiceFolders["Lists"].ServiceFolders["Tasks"].Contains("Tasks"));
        }
    }
}
