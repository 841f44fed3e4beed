/*
 * Tests process-instance state with no server. Line and activity instances are found in their
 * collections, slots are saved to an ArchiveX and loaded back, and attachment bytes are read from
 * a stream more than once.
 */
using System;
using System.IO;
using SourceCode.KO;
using SourceCode.Workflow.Runtime;
using Xunit;

namespace SourceCode.KO.Tests
{
    /// <summary>
    /// Parts of a process instance kept in memory and in its saved archive: line instances found
    /// by ID, slots read back from the archive, and attachment content read for each save.
    /// </summary>
    public class InstanceStateTests
    {
        [Fact]
        public void ALineInstanceIsFoundByItsIdAndAnUnknownIdGivesNull()
        {
            // IDs 20 and 10 are added in that order, and Find(10) gives the second one, so the
            // lookup goes by ID and not by position.
            var lines = new LineInstances(null);
            var first = new LineInstance(null) { m_ID = 20 };
            var second = new LineInstance(null) { m_ID = 10 };
            lines.Add(first);
            lines.Add(second);

            Assert.Same(second, lines.Find(10));
            Assert.Null(lines.Find(99));
        }

        [Fact]
        public void AfterFinishedActivityInstancesAreDroppedTheNameFindsOnlyTheOnesKept()
        {
            var activity = new Activity(null) { m_Name = "Approve" };
            var done = new ActivityInstance(null) { m_ID = 1, m_Activity = activity, m_Status = ActInstStatus.Completed };
            var open = new ActivityInstance(null) { m_ID = 2, m_Activity = activity, m_Status = ActInstStatus.Active };
            var instances = new ActivityInstances(null);
            instances.Add(done);
            instances.Add(open);

            // CheckState drops the Completed instance, so Find("Approve") returns only the Active
            // one.
            instances.CheckState();

            Assert.Equal(new[] { open }, instances.Find("Approve"));
        }

        [Fact]
        public void ASlotSavedWithoutAUserIsReadBackWithoutOne()
        {
            // The version is added before saving and Update is called before GetBytes, so a fresh
            // ArchiveX built from those bytes reads the slot back.
            var ar = new ArchiveX();
            ar.AddVersion(31);
            new Slot(null, 3, null, DateTime.Now, DateTime.Now).Save(ar);
            ar.Update();

            var slot = new Slot(null, 0, null, DateTime.Now, DateTime.Now);
            // The slot built with ID 0 takes ID 3 from the archive, and its user stays null.
            slot.Load(new ArchiveX(ar.GetBytes()));

            Assert.Equal(3, slot.m_ID);
            Assert.Null(slot.User);
        }

        [Fact]
        public void AnAttachmentsContentIsReadWholeOnEverySave()
        {
            var attachment = new WorkflowAttachment("notes.txt", new MemoryStream(new byte[] { 1, 2, 3 }), "Folder\\Process", "user");

            // Both calls give all three bytes, so each read starts at the beginning of the stream.
            Assert.Equal(new byte[] { 1, 2, 3 }, attachment.ReadBytesFromStream());
            Assert.Equal(new byte[] { 1, 2, 3 }, attachment.ReadBytesFromStream());
        }
    }
}
