using System.Text;

namespace SourceCode.SmartObjects.Services.PdfConverter
{
    /// <summary>
    /// Finds a resource reference in markup: CheckForMatch until the reference starts, then
    /// Capture until its address ends, which ResourceUrl then holds.
    /// </summary>
    interface IResourceUrlMatcher
    {
        StringBuilder ResourceUrl { get; }

        int StartPosition { get; }

        bool CheckForMatch(char character, int orginalPosition);

        bool Capture(char character);

        void Reset();
    }
}
