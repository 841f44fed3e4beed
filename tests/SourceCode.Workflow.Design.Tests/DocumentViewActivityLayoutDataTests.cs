/*
 * Saves each of the three document-view layout types through Kprx.Save, loads it back with
 * Kprx.Load and checks that its Name is kept, so an activity, an event and a line layout can each
 * still be matched by name.
 */
using Xunit;

namespace SourceCode.Workflow.Design.Tests
{
    public class DocumentViewActivityLayoutDataTests
    {
        [Fact]
        public void LayoutsKeepTheNameTheyAreLookedUpByWhenSavedAndLoaded()
        {
            var activity = Kprx.Load<DocumentViewActivityLayoutData>(Kprx.Save(new DocumentViewActivityLayoutData { Name = "Approve" }));
            var @event = Kprx.Load<DocumentViewEventLayoutData>(Kprx.Save(new DocumentViewEventLayoutData { Name = "Send" }));
            var line = Kprx.Load<DocumentViewLineLayoutData>(Kprx.Save(new DocumentViewLineLayoutData { Name = "Approved" }));

            Assert.Equal("Approve", activity.Name);
            Assert.Equal("Send", @event.Name);
            Assert.Equal("Approved", line.Name);
        }
    }
}
