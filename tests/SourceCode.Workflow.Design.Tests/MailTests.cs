/*
 * Exercises a mail event item from design to build: it is saved and loaded with Kprx, then
 * PrepareConfigurationForBuild writes the run-time configuration, whose Attachments entry is an
 * XML string split over field parts and read back by joining their text. The second test checks
 * where an attachment's XML file-name field is taken from, depending on the field's scope and the
 * activity holding the event.
 */
using System.Linq;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Mail;
using Xunit;

namespace SourceCode.Workflow.Design.Tests
{
    [Collection(EnvironmentHost.Collection)]
    public class MailTests
    {
        [Fact]
        public void AMailEventWithAnAttachmentIsSavedLoadedBackAndConfiguredForTheRunTime()
        {
            var item = new MailEventItem { Version = 2, Importance = 2 };
            item.To.Parts.Add(new ValueTypePart("a@example.test"));
            // A list data field as Cc is what leads the build to wrap it in a flattening
            // decorator, checked below.
            item.Cc.Parts.Add(new DataFieldPart("Process", "Managers", DataTypes.String) { IsList = true });
            item.Subject = new K2Field(new ValueTypePart("Report"));
            item.Attachments.Add(new MailAttachmentItem { FileName = new K2Field(new ValueTypePart("report.pdf")), Location = new K2Field(new ValueTypePart("/files")), IsFileOnDisk = true });

            var loaded = Kprx.Load<MailEventItem>(Kprx.Save(item));

            Assert.Equal("a@example.test", loaded.To.Text);
            Assert.Equal("Report", loaded.Subject.Text);
            Assert.Equal(2, loaded.Importance);
            MailAttachmentItem attachment = Assert.Single(loaded.Attachments.Cast<MailAttachmentItem>());
            Assert.Equal("report.pdf", attachment.FileName.Text);
            Assert.True(attachment.IsFileOnDisk);
            // Only the disk flag was set, so the list-field flag loads as false.
            Assert.False(attachment.IsSOListField);

            ((IExtenderConfigProvider)loaded).PrepareConfigurationForBuild();

            string attachments = string.Concat(loaded.Extender.Configuration["Attachments"].Parts.Cast<K2FieldPart>().Select(p => p.Text));
            // Attachment settings are written as lower-case elements, with the disk flag first and
            // written as True.
            Assert.StartsWith("<mailevent><attachments><attachment><isfileondisk>True</isfileondisk>", attachments);
            Assert.Contains("<filename>report.pdf</filename><location>/files</location>", attachments);
            // A list of recipients is joined with semicolons at run time.
            var cc = Assert.IsType<DecoratorPart>(Assert.Single(loaded.Extender.Configuration["Cc"].Parts));
            Assert.Equal(DecoratorPartOptions.FlattenList, cc.DecoratorPartOption);
            Assert.Contains("<DecoratorPartOption>FlattenList</DecoratorPartOption><DecoratorPartFormatOption>PlainText</DecoratorPartFormatOption><AdditionalData>;</AdditionalData>", cc.OnGetGetRuntimeData());
            // No originator setting was given, so ToOriginator is written as the lower-case text
            // false.
            Assert.Equal("false", loaded.Extender.Configuration["ToOriginator"].Text);
        }

        /// <summary>
        /// Builds the item's configuration and joins the text of its Attachments parts into one XML
        /// string.
        /// </summary>
        private static string Attachments(MailEventItem item)
        {
            ((IExtenderConfigProvider)item).PrepareConfigurationForBuild();
            return string.Concat(item.Extender.Configuration["Attachments"].Parts.Cast<K2FieldPart>().Select(p => p.Text));
        }

        [Fact]
        public void AnAttachmentNamedFromAnXmlFieldIsBuiltWithNoContentAndFromTheStepsOwnField()
        {
            var item = new MailEventItem { Version = 2 };
            // A file name from a process XML field, on an item held by no activity, leaves the XML
            // file-name field element empty.
            item.Attachments.Add(new MailAttachmentItem { FileName = new K2Field(new XmlFieldPart("Process", "Files", "/files/f/n", "/files/f/n")) });
            Assert.Contains("<xmlfilenamefield></xmlfilenamefield>", Attachments(item));

            // Both XML fields of a file collection are read from the activity when they belong to it.
            var activity = new DefaultActivity { Name = "Send" };
            activity.XmlFields.Add(new XmlField("Files") { Value = "<files><f><n>a.txt</n><c>QQ==</c></f></files>" });
            // The mail event sits in an activity that holds a Files XML field, and both the
            // attachment's name and content point at Activity scope, so the build writes Files
            // with its path and scope.
            var mail = new MailEvent();
            activity.Events.Add(mail);
            mail.EventItem.Version = 2;
            mail.EventItem.Attachments.Add(new MailAttachmentItem
            {
                FileName = new K2Field(new XmlFieldPart("Activity", "Files", "/files/f/n", "/files/f/n")),
                Content = new K2Field(new XmlFieldPart("Activity", "Files", "/files/f/c", "/files/f/c")),
            });
            Assert.Contains("<xmlfilenamefield>Files</xmlfilenamefield><xmlfilenamexpath>/files/f/n</xmlfilenamexpath><xmlfilenamefieldscope>Activity</xmlfilenamefieldscope>", Attachments(mail.EventItem));
        }
    }
}
