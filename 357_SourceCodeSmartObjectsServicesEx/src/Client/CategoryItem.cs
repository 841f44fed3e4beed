/*
 * Holds a named mail category with its display colour, plus two fixed colour tables. Instances can
 * only be built inside this assembly through the constructor, which sets all three properties at
 * once. CategoryColors is an indexed list whose entry 0 is the no-colour value. ColorMap keys the
 * same colours by the Microsoft.Graph CategoryColor enum, and its values match CategoryColors from
 * index 1 onward in the same order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.Graph;

namespace SourceCode.SmartObjects.Services.Exchange.Client
{
    public class CategoryItem
    {
        #region Constructors

        /// <summary>
        /// No argument is checked: a null name or an empty Guid is stored as given.
        /// </summary>
        internal CategoryItem(Guid id, string name, Color color)
        {
            Id = id;
            Name = name;
            Color = color;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Id is internal, so it can be read and set only inside this assembly, while Name and
        /// Color are public.
        /// </summary>
        internal Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// GetHex in this document turns this value into "#RRGGBB"; for example (228, 99, 106)
        /// becomes #E4636A.
        /// </summary>
        public Color Color { get; set; }

        #endregion Properties

        #region Static Properties

        /// <summary>
        /// Color.FromArgb with three arguments gives full opacity, so every entry has alpha 255.
        /// The array has 26 entries, indexes 0 to 25, and indexing past 25 throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal static readonly Color[] CategoryColors = new[]
        {
            Color.FromArgb(255, 255, 255), // None,
            Color.FromArgb(228, 99, 106), // Red,
            Color.FromArgb(244, 148, 84), // Orange,
            Color.FromArgb(255, 202, 76), // Brown,
            Color.FromArgb(255, 254, 61), // Yellow,
            Color.FromArgb(131, 209, 122), // Green,
            Color.FromArgb(123, 210, 181), // Teal,
            Color.FromArgb(176, 193, 138), // Olive,
            Color.FromArgb(114, 155, 217), // Blue,
            Color.FromArgb(146, 120, 209), // Purple,
            Color.FromArgb(195, 130, 162), // Cranberry,
            Color.FromArgb(196, 204, 221), // Steel,
            Color.FromArgb(75, 89, 120), // DarkSteel,
            Color.FromArgb(168, 168, 168), // Gray,
            Color.FromArgb(82, 82, 82), // DarkGray,
            Color.FromArgb(0, 0, 0), // Black,
            Color.FromArgb(171, 29, 36), // DarkRed,
            Color.FromArgb(177, 79, 13), // DarkOrange,
            Color.FromArgb(171, 123, 5), // DarkBrown,
            Color.FromArgb(153, 148, 0), // DarkYellow,
            Color.FromArgb(53, 121, 43), // DarkGreen,
            Color.FromArgb(46, 125, 100), // DarkTeal,
            Color.FromArgb(95, 108, 58), // DarkOlive,
            Color.FromArgb(42, 81, 145), // DarkBlue,
            Color.FromArgb(80, 50, 143), // DarkPurple,
            Color.FromArgb(130, 55, 95) // DarkCranberry
        };

        /// <summary>
        /// Each PresetN key maps to the colour at CategoryColors[N + 1]; for example Preset0 gives
        /// (228, 99, 106), which is CategoryColors[1], and Preset24 gives CategoryColors[25]. The
        /// map holds 25 keys, so reading it with the indexer for any other enum value throws
        /// KeyNotFoundException, while TryGetValue returns false.
        /// </summary>
        internal static readonly Dictionary<CategoryColor, Color> ColorMap = new Dictionary<CategoryColor, Color>
        {
            { CategoryColor.Preset0, Color.FromArgb(228, 99, 106) }, // Red,
            { CategoryColor.Preset1, Color.FromArgb(244, 148, 84) }, // Orange,
            { CategoryColor.Preset2, Color.FromArgb(255, 202, 76) }, // Brown,
            { CategoryColor.Preset3, Color.FromArgb(255, 254, 61) }, // Yellow,
            { CategoryColor.Preset4, Color.FromArgb(131, 209, 122) }, // Green,
            { CategoryColor.Preset5, Color.FromArgb(123, 210, 181) }, // Teal,
            { CategoryColor.Preset6, Color.FromArgb(176, 193, 138) }, // Olive,
            { CategoryColor.Preset7, Color.FromArgb(114, 155, 217) }, // Blue,
            { CategoryColor.Preset8, Color.FromArgb(146, 120, 209) }, // Purple,
            { CategoryColor.Preset9, Color.FromArgb(195, 130, 162) }, // Cranberry,
            { CategoryColor.Preset10, Color.FromArgb(196, 204, 221) }, // Steel,
            { CategoryColor.Preset11, Color.FromArgb(75, 89, 120) }, // DarkSteel,
            { CategoryColor.Preset12, Color.FromArgb(168, 168, 168) }, // Gray,
            { CategoryColor.Preset13, Color.FromArgb(82, 82, 82) }, // DarkGray,
            { CategoryColor.Preset14, Color.FromArgb(0, 0, 0) }, // Black,
            { CategoryColor.Preset15, Color.FromArgb(171, 29, 36) }, // DarkRed,
            { CategoryColor.Preset16, Color.FromArgb(177, 79, 13) }, // DarkOrange,
            { CategoryColor.Preset17, Color.FromArgb(171, 123, 5) }, // DarkBrown,
            { CategoryColor.Preset18, Color.FromArgb(153, 148, 0) }, // DarkYellow,
            { CategoryColor.Preset19, Color.FromArgb(53, 121, 43) }, // DarkGreen,
            { CategoryColor.Preset20, Color.FromArgb(46, 125, 100) }, // DarkTeal,
            { CategoryColor.Preset21, Color.FromArgb(95, 108, 58) }, // DarkOlive,
            { CategoryColor.Preset22, Color.FromArgb(42, 81, 145) }, // DarkBlue,
            { CategoryColor.Preset23, Color.FromArgb(80, 50, 143) }, // DarkPurple,
            { CategoryColor.Preset24, Color.FromArgb(130, 55, 95) } // DarkCranberry
        };

        #endregion Static Properties
    }
}
