/*
 * Holds plain data for conflict handling: ComboBoxItem pairs a display text with a ConflictAction,
 * and ConflictItem pairs an item name with a required-reference flag.
 */
using System.Windows.Forms;
using SourceCode.ComponentModel.Interfaces;
using SourceCode.ComponentModel.Models;
using SourceCode.ComponentModel.SourceControl.Items;
using SourceCode.ComponentModel.SourceControl.Providers.Runtime.Interfaces.Direct;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.CustomControls;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;

namespace SourceCode.Management.Controls
{
    public class ComboBoxItem
    {
        public string Text { get; set; }
        public ConflictAction Value { get; set; }

        public ComboBoxItem(string text, ConflictAction conflictAction)
        {
            Text = text;
            Value = conflictAction;
        }

        /// <summary>
        /// A ComboBox shows each item's ToString result, so the list displays Text while the
        /// selected item still carries Value.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }

    public class ConflictItem
    {
        public string ItemName { get; set; }
        public bool RequiredReference { get; set; }

        /// <summary>
        /// Stores both values as given; a null or empty name is not checked here.
        /// </summary>
        public ConflictItem(string itemName, bool requiredRef)
        {
            ItemName = itemName;
            RequiredReference = requiredRef;
        }
    }
}
