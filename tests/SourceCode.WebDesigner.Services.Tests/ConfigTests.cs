using System;
using System.Data.SqlClient;
using SourceCode.WebDesigner.Config;
using Xunit;

namespace SourceCode.WebDesigner.Services.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void TheShapeToolboxIsReadFromTheDesignerDatabase()
        {
            // The logic shapes come from the designer database's [Designer].[GetShapes]; no SQL
            // Server listens here, so the call stops at that connection. Once another test has
            // touched System.Web, Mono reads the configuration as a web site's, which holds no
            // connection strings here: the call runs in a domain of its own on the test configuration.
            var setup = new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
            };
            AppDomain domain = AppDomain.CreateDomain("shapes", null, setup);
            try
            {
                var probe = (ShapesProbe)domain.CreateInstanceAndUnwrap(typeof(ShapesProbe).Assembly.FullName, typeof(ShapesProbe).FullName);
                Assert.Equal(typeof(SqlException).FullName, probe.GetShapesFailure());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public class ShapesProbe : MarshalByRefObject
        {
            public string GetShapesFailure()
            {
                try
                {
                    new Shapes().GetShapes();
                    return null;
                }
                catch (Exception ex)
                {
                    return ex.GetType().FullName;
                }
            }
        }
    }
}
