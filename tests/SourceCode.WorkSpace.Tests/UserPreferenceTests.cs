/*
 * Checks that CreateUserPreferenceLayout maps the comma-separated values to their own named
 * Preference entries by position.
 */
using System.Xml;
using SourceCode.WorkSpace.Web;
using Xunit;

namespace SourceCode.WorkSpace.Tests
{
    public class UserPreferenceTests
    {
        [Fact]
        public void EachPreferenceKeepsItsOwnValue()
        {
            // The last three values are all different, so a swap between the defaultCategory,
            // defaultAction and modeTypes slots fails an assertion.
            XmlDocument preferences = new Generic().CreateUserPreferenceLayout("true,300px,Columns,True,app,category,action,runMode");

            Assert.Equal("category", preferences.SelectSingleNode("//Preference[@name='defaultCategory']/@value").Value);
            Assert.Equal("action", preferences.SelectSingleNode("//Preference[@name='defaultAction']/@value").Value);
            Assert.Equal("runMode", preferences.SelectSingleNode("//Preference[@name='modeTypes']/@value").Value);
        }
    }
}
