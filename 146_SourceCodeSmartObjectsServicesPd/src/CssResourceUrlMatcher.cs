/*
 * Finds CSS url( references in a character stream that has already been uppercased, and collects
 * the URL text that follows. ResourceParser feeds characters to CheckForMatch until every pattern
 * in the list has matched in order, then feeds raw characters to Capture until it returns false,
 * and finally calls Reset. StartPosition records where the captured URL begins in the parser's
 * output.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SourceCode.SmartObjects.Services.PdfConverter
{
    class CssResourceUrlMatcher : IResourceUrlMatcher
    {
        private bool _capturing;

        private int _matchPosition;

        private List<IMatchPattern> _matchPatterns;

        public StringBuilder ResourceUrl { get; set; }

        public int StartPosition { get; set; }

        public CssResourceUrlMatcher(List<IMatchPattern> matchPatterns)
        {
            _matchPatterns = matchPatterns;
            Reset();
        }

        /// <summary>
        /// Offers the character only to the pattern at _matchPosition and moves on when that
        /// pattern reports a match. When the last pattern has matched, capture starts, the URL
        /// buffer is cleared and orginalPosition is stored. The return value tells the parser to
        /// switch to Capture.
        /// </summary>
        public bool CheckForMatch(char character, int orginalPosition)
        {
            if (_matchPatterns[_matchPosition].CheckForMatch(character))
            {
                // A pattern that matched but set IsReset makes the whole sequence start again from
                // the first pattern.
                if (_matchPatterns[_matchPosition].IsReset)
                {
                    Reset();
                }
                else
                {
                    _matchPosition++;
                }

            }

            if (_matchPosition == _matchPatterns.Count)
            {
                _capturing = true;
                ResourceUrl = new StringBuilder();
                StartPosition = orginalPosition;
            }

            return _capturing;
        }

        /// <summary>
        /// Capture ends at the first ')'. Quote characters are dropped, and everything else,
        /// whitespace included, is kept. Example: url("img/a.png") collects img/a.png.
        /// </summary>
        public bool Capture(char character)
        {
            if (character == ')')
            {
                _capturing = false;
            }
            else if ((character == '"') || (character == '\''))
            {

            }
            else
            {
                ResourceUrl.Append(character);
            }

            return _capturing;
        }



        /// <summary>
        /// Clears the capture state and resets every pattern, so the next CheckForMatch starts
        /// again from the first pattern.
        /// </summary>
        public void Reset()
        {
            StartPosition = 0;
            _capturing = false;
            _matchPosition = 0;
            ResourceUrl = new StringBuilder();
            foreach (IMatchPattern pattern in _matchPatterns)
            {
                pattern.Reset();
            }
        }
    }
}
