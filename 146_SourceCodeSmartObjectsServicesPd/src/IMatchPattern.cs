namespace SourceCode.SmartObjects.Services.PdfConverter
{
    /// <summary>
    /// A term matched one character at a time. CheckForMatch is true once the whole term has been
    /// met; IsReset tells that the last character broke the match and the pattern started over.
    /// </summary>
    interface IMatchPattern
    {
        bool IsReset { get; }

        bool CheckForMatch(char character);

        void Reset();
    }
}
