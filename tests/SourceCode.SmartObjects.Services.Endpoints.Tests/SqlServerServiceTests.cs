using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SourceCode.SmartObjects.Services.SQL;
using SourceCode.SmartObjects.Services.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.Endpoints.Tests
{
    /// <summary>
    /// The SQL Server service (255): no SQL Server runs here, so its describe runs up to the
    /// database call, which a listener on 127.0.0.1 sees arrive and then drops.
    /// </summary>
    public class SqlServerServiceTests
    {
        [Fact]
        public void TheSqlServerService_DescribesBySendingItsQueryToTheConfiguredServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var describe = Task.Run(() => BrokerHost.Describe(typeof(SqlServerService), new Dictionary<string, string>
                {
                    ["Database Server"] = "127.0.0.1," + ((IPEndPoint)listener.LocalEndpoint).Port,
                    ["Database"] = "Sales"
                }, config =>
                {
                    var authentication = config.Element("serviceauthentication");
                    authentication.SetAttributeValue("impersonate", "false");
                    authentication.SetElementValue("username", "sales");
                    authentication.SetElementValue("password", "secret");
                }));
                var connection = listener.AcceptSocketAsync();
                Assert.True(connection.Wait(TimeSpan.FromSeconds(20)));
                connection.Result.Close();
                Assert.Empty(describe.Result.Element("serviceobject").Element("objects").Elements());
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// A list filter reaches the SQL text only as parameter names: its values, quotes and
        /// wildcards included, never do.
        /// </summary>
        [Fact]
        public void AFilter_PutsItsValuesInParameters()
        {
            string Compare(string op, string value) =>
                "<" + op + "><left><propertyexp name=\"Name\" /></left><right><valueexp sotype=\"text\">" + value + "</valueexp></right></" + op + ">";
            var where = new SqlServerFilter("<filterexp><or><left>" + Compare("equals", "x' or 1=1 --") + "</left><right>" + Compare("contains", "50%_off") + "</right></or></filterexp>").ToString();

            Assert.Matches(@"^\(Name = @filterParamValue1\w+ or Name like N'%' \+ @filterParamValue2\w+ \+ '%'\)$", where);
        }

        /// <summary>
        /// An image comparison matches with LIKE; the text comparison after it stays an equality.
        /// </summary>
        [Fact]
        public void AnImageEquality_LeavesTheNextEqualityAnEquality()
        {
            string Compare(string type, string value) =>
                "<equals><left><propertyexp name=\"Name\" /></left><right><valueexp sotype=\"" + type + "\">" + value + "</valueexp></right></equals>";
            var where = new SqlServerFilter("<filterexp><and><left>" + Compare("image", "logo.png") + "</left><right>" + Compare("text", "Sales") + "</right></and></filterexp>").ToString();

            Assert.Matches(@"^\(Name LIKE @filterParamValue1\w+ and Name = @filterParamValue2\w+\)$", where);
        }
    }
}
