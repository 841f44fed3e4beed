using System.IO;
using System.Reflection;
using SourceCode.Framework;
using Xunit;

namespace SourceCode.Framework.Tests
{
    public class FusionTests
    {
        [Fact]
        public void CacheEnumerationListsTheAssembliesOfANameWithTheirInstalledFiles()
        {
            Fusion.IAssemblyEnum cache = Fusion.CreateGACEnum(Fusion.CreateAssemblyNameObject("System"));
            Fusion.IAssemblyName found;
            int count = 0;

            while (Fusion.GetNextAssembly(cache, out found) == 0)
            {
                count++;
                AssemblyName name = new AssemblyName { Name = Fusion.GetName(found), Version = Fusion.GetVersion(found), CultureInfo = Fusion.GetCulture(found) };
                name.SetPublicKeyToken(Fusion.GetPublicKeyToken(found));

                Assert.Equal("System", name.Name);
                Assert.Equal(8, name.GetPublicKeyToken().Length);
                Assert.True(File.Exists(Fusion.GetAssemblyInstalledPath(name, true, Fusion.GACLocations.GAC)));
            }

            Assert.True(count > 0);
            Assert.Null(found);
            Assert.Equal(1, Fusion.GetNextAssembly(Fusion.CreateGACEnum(Fusion.CreateAssemblyNameObject("No.Such.Assembly")), out found));
        }
    }
}
