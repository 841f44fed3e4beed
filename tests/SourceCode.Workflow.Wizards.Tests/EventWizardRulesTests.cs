/*
 * Checks the static rules that decide whether a field part dropped on a mail or SmartObject wizard
 * page is accepted. Data fields are judged by their data type, workflow context fields by the
 * property they name, and literal values by whether their text fits the SmartObject property type.
 */
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Wizards.SmartObjects;
using Xunit;
using MailCommon = SourceCode.Workflow.Wizards.Mail.Common;

namespace SourceCode.Workflow.Wizards.Tests
{
    /// <summary>
    /// The rules the mail and SmartObject event wizards' pages apply to the fields dropped on them.
    /// </summary>
    public class EventWizardRulesTests
    {
        [Fact]
        public void MailAttachments_TakeFilePathsBinariesAndTheProcessAttachments_AndWrapItsComments()
        {
            // Path and Binary fields can be wrapped as mail attachments, while a String field is
            // refused.
            Assert.True(MailCommon.CanWrapDataFieldAsAttachment(new DataFieldPart(new DataField("file", DataTypes.Path))));
            Assert.True(MailCommon.CanWrapDataFieldAsAttachment(new DataFieldPart(new DataField("bytes", DataTypes.Binary))));
            Assert.False(MailCommon.CanWrapDataFieldAsAttachment(new DataFieldPart(new DataField("text", DataTypes.String))));

            // Context fields carry no data type, so the attachment and comment checks go by the
            // property each part refers to.
            WorkflowContextFieldPart attachments = new WorkflowContextFieldPart(WorkflowContextProperty.ProcessAttachments);
            WorkflowContextFieldPart comments = new WorkflowContextFieldPart(WorkflowContextProperty.ProcessComments);
            Assert.True(MailCommon.CanWrapWorkflowContextFieldPartAsAttachment(attachments));
            // The process comments are refused as an attachment but accepted as a comment, so each
            // context property takes exactly one of the two roles in this test.
            Assert.False(MailCommon.CanWrapWorkflowContextFieldPartAsAttachment(comments));
            Assert.True(MailCommon.CanWrapWorkflowContextFieldPartAsComment(comments));
        }

        [Fact]
        public void SmartObjectProperties_TakeOnlyFieldsAndValuesOfTheirType()
        {
            // An Integer field fits a Number property, while a String field does not, even though
            // string text might parse as a number.
            Assert.True(SmartObjectEventHelper.ValidK2FieldPartForProperty(new DataFieldPart(new DataField("n", DataTypes.Integer)), PropertyType.Number));
            Assert.False(SmartObjectEventHelper.ValidK2FieldPartForProperty(new DataFieldPart(new DataField("s", DataTypes.String)), PropertyType.Number));
            Assert.True(SmartObjectEventHelper.ValidK2FieldPartForProperty(new DataFieldPart(new DataField("b", DataTypes.Boolean)), PropertyType.YesNo));
            // A Date field is refused for a TimeSpan property, so date and time span are treated
            // as different kinds.
            Assert.False(SmartObjectEventHelper.ValidK2FieldPartForProperty(new DataFieldPart(new DataField("d", DataTypes.Date)), PropertyType.TimeSpan));
            // A literal is judged by its text: "12" reads as a number and fits Autonumber, while
            // "abc" does not fit Number.
            Assert.True(SmartObjectEventHelper.ValidK2FieldPartForProperty(new ValueTypePart("12"), PropertyType.Autonumber));
            Assert.False(SmartObjectEventHelper.ValidK2FieldPartForProperty(new ValueTypePart("abc"), PropertyType.Number));
        }
    }
}
