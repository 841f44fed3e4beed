/*
 * Checks that the add-user-to-group validator reports each item reference its event reads when no
 * step of the process creates it, one line per reference.
 */
using SourceCode.WebDesigner.Designer.Events.ActiveDirectory.AddUserToGroup;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Xunit;

namespace SourceCode.WebDesigner.Designer.Tests
{
    public class ActiveDirectoryEventTests
    {
        [Fact]
        public void AddUserToGroupReportsReferencesNoEarlierStepCreates()
        {
            Process process = new Process(null, "Default", "proj");
            Activity activity = new Activity(process, 0);
            activity.Name = activity.DisplayName = "Add";
            // The item reference Mgr is named directly and Grp through a Field*Reference* group
            // value; the second group value is a simple expression, Sales, which adds no line.
            activity.WizardEventXml =
                "<Event name=\"AddUserToGroup\"><EventPageDetails /><EventItemProperties>" +
                "<Property><Name>ItemReferenceName</Name><Value>Mgr</Value></Property>" +
                "<Property><Name>Groups</Name><Property><Value>Field*Reference*@name='Grp']</Value></Property>" +
                "<Property><Value>&lt;Expression Simple=\"True\"&gt;Sales&lt;/Expression&gt;</Value></Property></Property>" +
                "</EventItemProperties></Event>";

            string message = new AddUserToGroupValidator().Validate(process, activity);

            // The message is split on carriage returns and the fifth space-separated word of each
            // line is the reference name, with Grp reported before Mgr.
            Assert.Equal(new[] { "Grp", "Mgr" }, System.Array.ConvertAll(message.Split('\r'), m => m.Split(' ')[4]));
        }
    }
}
