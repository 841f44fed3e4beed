namespace SourceCode.SmartObjects.Services.PdfConverter
{
    /// <summary>
    /// Matches a fixed run of characters, such as "&lt;LINK": each character that follows the run
    /// moves it on, and any other starts it over.
    /// </summary>
    class IncludePattern : IMatchPattern
    {
        private readonly char[] _term;
        private int _position;

        public IncludePattern(char[] term)
        {
            _term = term;
            Reset();
        }

        public bool IsReset { get; set; }

        public bool CheckForMatch(char character)
        {
            IsReset = false;
            if (character != _term[_position])
            {
                Reset();
                // The character that broke the run may start it again.
                if (character != _term[0])
                {
                    return false;
                }
                IsReset = false;
            }

            _position++;
            if (_position < _term.Length)
            {
                return false;
            }

            _position = 0;
            return true;
        }

        public void Reset()
        {
            _position = 0;
            IsReset = true;
        }
    }
}
