/*
 * Finds the quoted URL that follows a sequence of patterns in uppercased input, for example "<IMG"
 * then "SRC=". ResourceParser calls CheckForMatch with each non-whitespace character until every
 * pattern has matched in order. It then calls Capture with raw characters until Capture returns
 * false, and calls Reset after that. An IncludeExcludePattern that signals IsReset sends matching
 * back to the first pattern.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SourceCode.SmartObjects.Services.PdfConverter
{
    class ResourceUrlMatcher : IResourceUrlMatcher
    {
        private bool _capturing;

        /// <summary>
        /// The quote that opened the URL. Only the same character closes it, so a ' inside a
        /// "-quoted URL is kept.
        /// </summary>
        private char? _quoteToMatch;

        private int _matchPosition;

        private List<IMatchPattern> _matchPatterns;



        public ResourceUrlMatcher(List<IMatchPattern> matchPatterns)
        {
            _matchPatterns = matchPatterns;
            Reset();
        }

        public StringBuilder ResourceUrl { get; set; }

        public int StartPosition { get; set; }

        /// <summary>
        /// Unlike the CSS matcher, this also restarts when the current pattern fails but reports
        /// IsReset. Example: in &lt;link rel="x"&gt; the "&gt;" trips the exclusion before any
        /// "HREF=", and matching waits for the next "&lt;LINK".
        /// </summary>
        public bool CheckForMatch(char character, int orginalPosition)
        {

            if (_matchPatterns[_matchPosition].CheckForMatch(character))
            {
                if (_matchPatterns[_matchPosition].IsReset)
                {
                    Reset();
                }
                else
                {
                    _matchPosition++;
                }

            }
            else if (_matchPatterns[_matchPosition].IsReset)
            {
                Reset();
            }
            // Once every pattern has matched, capture begins. The buffer is cleared and
            // orginalPosition is kept as the place to insert the replacement.
            if (_matchPosition == _matchPatterns.Count)
            {
                _capturing = true;
                ResourceUrl = new StringBuilder();
                StartPosition = orginalPosition;
            }

            return _capturing;
        }

        /// <summary>
        /// Before a quote is seen, other characters are added to the URL. The first " or ' is
        /// stored rather than added. Capture ends at the next identical quote. Example: "a.png"
        /// gives a.png, and the closing quote ends capture.
        /// </summary>
        public bool Capture(char character)
        {

            if (_quoteToMatch == null)
            {
                if (character == '"' || character == '\'')
                {
                    _quoteToMatch = character;
                }
                else
                {
                    ResourceUrl.Append(character);
                }
            }
            else
            {
                if (character == _quoteToMatch)
                {
                    _capturing = false;
                }
                else
                {
                    ResourceUrl.Append(character);
                }
            }
            return _capturing;
        }

        /// <summary>
        /// Returns to the first pattern with no quote and an empty buffer, and resets every
        /// pattern.
        /// </summary>
        public void Reset()
        {
            StartPosition = 0;
            _capturing = false;
            _quoteToMatch = null;
            _matchPosition = 0;
            ResourceUrl = new StringBuilder();
            foreach (IMatchPattern pattern in _matchPatterns)
            {
                pattern.Reset();
            }
        }
    }
}
