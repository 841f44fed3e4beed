using System.Drawing;
using ViewProcessInstance;
using Xunit;

namespace SourceCode.VisualStudio.Tests
{
    /// <summary>The status map's connectors as they follow the activities they join.</summary>
    public class StatusMapTests
    {
        [Fact]
        public void CornerLineKeepsToTheFacingEdgesWhenTheFinishActivityMoves()
        {
            var start = new Activity(new Rectangle(100, 100, 80, 40));
            var finish = new Activity(new Rectangle(300, 250, 80, 40));
            var line = new H1Line();

            line.Init("Approve", start, finish, new Point(140, 140), Point.Empty, new Point(300, 270));
            Assert.Equal(new Point(140, 140), line.m_Start);
            Assert.Equal(new Point(300, 270), line.m_Finish);

            // Moved above and left of the start activity: the line leaves from the top and enters on the right.
            finish.m_Rect = new Rectangle(0, 0, 60, 40);
            line.Adjust(DragType.DragNothing);
            Assert.Equal(new Point(140, 100), line.m_Start);
            Assert.Equal(new Point(60, 20), line.m_Finish);
        }
    }
}
