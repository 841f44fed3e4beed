using System.Windows.Ink;

namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// Collects the ink strokes drawn on the process designer for letter recognition. The designer
    /// creates it and initializes it when it loads, and drops it when it is disposed.
    /// </summary>
    internal class AlphaRecognizer
    {
        private StrokeCollection _strokes;

        internal void Initialize()
        {
            _strokes = new StrokeCollection();
        }
    }
}
