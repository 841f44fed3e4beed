/*
 * Bit flags for tree display: check-state propagation, hiding of toolbars, columns and right-hand
 * panes, and a wait spinner. Composite members are ORs of single bits, so HasFlag on a composite
 * needs every one of its bits set.
 */
using System;

namespace SourceCode.Management.Controls.Framework
{
    [Flags]
    public enum UIDisplayOptions
    {
        None = 0,
        HideToolbars = 1 << 12,
        /// <summary>
        /// Uses bit 0, which no other single option shares.
        /// </summary>
        EnableAutoParentCheck = 1 << 0,
        EnableAutoChildCheck = 1 << 2,
        EnableInheritedCheckState = 1 << 3,
        HideCheckboxes = 1 << 4,
        HideStatusColumn = 1 << 5,
        HideActionColumn = 1 << 6,
        EnableWaitSpinner = 1 << 7,
        HideStatusAndActionColumns = HideStatusColumn | HideActionColumn,
        HideProperties = 1 << 8,
        HideUsedBy = 1 << 9,
        HideDependencies = 1 << 10,
        HideData = 1 << 11,
        HideRightHandPane = HideProperties | HideUsedBy | HideDependencies,
        /// <summary>
        /// Equals 1 | 4 | 8 = 13.
        /// </summary>
        Default = EnableAutoParentCheck | EnableAutoChildCheck | EnableInheritedCheckState,
        /// <summary>
        /// Bit 1 appears only here; with bits 2 and 3 the value is 14, so setting it also sets
        /// EnableAutoChildCheck and EnableInheritedCheckState.
        /// </summary>
        ShowPropertyWindow = 1 << 1 | EnableAutoChildCheck | EnableInheritedCheckState,
    }
}
