/*
 * Hands out brushes from a fixed list of nine opaque colours, one after another in round-robin
 * order. Reading CurrentColour is not side-effect free: each read returns the next brush and
 * advances a shared counter. Two callers reading the same instance therefore interleave through
 * one sequence.
 */
using System;
using System.Windows.Media;
using System.Collections.Generic;

namespace SourceCode.Viewflow.SLViewer
{
    /// <summary>
    /// Represents a collection of colours that can be retrieved one by one when needed.
    /// </summary>
    public class Palette
    {
        #region Public Properties
        public SolidColorBrush CurrentColour
        {
            get
            {
                if (_colours.Count > 0)
                {
                    // Wraps the index once it passes the end. With nine colours, returning index 8
                    // leaves the counter at 9, which is greater than 8. The next read resets it to
                    // 0 and returns the first colour again.
                    if (_getColourCount > _colours.Count - 1)
                        _getColourCount = 0;

                    _currentColour = _colours[_getColourCount];
                    _getColourCount++;
                    return _currentColour;
                }

                // If the list is empty, a new opaque white brush is returned on every read and the
                // counter is not touched.
                return new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            }
        }
        #endregion

        #region Private Variables
        /// <summary>
        /// Index of the brush the next read of CurrentColour will return.
        /// </summary>
        private Int32 _getColourCount = 0;
        private List<SolidColorBrush> _colours;
        private SolidColorBrush _currentColour;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of <see cref="Palette">Palette</see>.
        /// </summary>
        public Palette()
        {
            // The order of these additions sets the cycle order, and alpha 255 makes every colour
            // fully opaque.
            _colours = new List<SolidColorBrush>();
            _colours.Add(new SolidColorBrush(Color.FromArgb(255, 93, 151, 49)));
            _colours.Add(new SolidColorBrush(Color.FromArgb(255, 0, 106, 114)));
            _colours.Add(new SolidColorBrush(Color.FromArgb(255, 180, 46, 52)));
            _colours.Add(new SolidColorBrush(Color.FromArgb(255, 226, 228, 119)));
            _colours.Add(new SolidColorBrush(Color.FromArgb(255, 212, 137, 28)));
            _colours.Add(new SolidColorBrush(Color.FromArgb(255, 114, 174, 182)));
            _colours.Add(new SolidColorBrush(Color.FromArgb(255, 222, 180, 7)));
            _colours.Add(new SolidColorBrush(Color.FromArgb(255, 103, 98, 0)));
            _colours.Add(new SolidColorBrush(Color.FromArgb(255, 147, 84, 3)));
        }
        #endregion

    }
}
