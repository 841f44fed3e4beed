/*
 * Matches a character sequence that can be cancelled by another one. Each character goes first to
 * the inclusion pattern, and only when that pattern does not match is it offered to the exclusion
 * pattern. A match of the exclusion pattern resets both and sets IsReset. ResourceUrlMatcher
 * reacts to IsReset by starting again from its first pattern, so a "HREF=" pattern with ">" as
 * exclusion stops searching at the end of the tag.
 */
namespace SourceCode.SmartObjects.Services.PdfConverter
{
    class IncludeExcludePattern : IMatchPattern
    {

        IMatchPattern _inclusionTerm;
        IMatchPattern _exclusionTerm;
        bool _matched;

        public bool IsReset { get; set; }

        public IncludeExcludePattern(IMatchPattern inclusionTerm, IMatchPattern exclusionTerm)
        {
            _inclusionTerm = inclusionTerm;
            _exclusionTerm = exclusionTerm;
            _matched = false;
        }

        /// <summary>
        /// IsReset is cleared on every call, so it only reports a reset caused by this character.
        /// </summary>
        public bool CheckForMatch(char character)
        {
            IsReset = false;
            _matched = _inclusionTerm.CheckForMatch(character);

            if (!_matched)
            {
                if (_exclusionTerm.CheckForMatch(character))
                {
                    Reset();
                }
            }

            return _matched;
        }

        /// <summary>
        /// Reset marks IsReset true, both when called by the owning matcher and when triggered by
        /// the exclusion pattern.
        /// </summary>
        public void Reset()
        {
            _inclusionTerm.Reset();
            _exclusionTerm.Reset();
            _matched = false;
            IsReset = true;
        }
    }
}
