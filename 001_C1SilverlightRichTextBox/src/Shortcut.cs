/*
 * Models a keyboard shortcut as a modifier-plus-key pair with value equality. This lets a list of
 * shortcuts, such as FilteredTextBox's filter, be searched with Contains.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
namespace C1.Silverlight.RichTextBox
{
    internal struct Shortcut
    {
        public ModifierKeys Modifier;
        public Key Key;

        public Shortcut(ModifierKeys modifier, Key key)
        {
            Modifier = modifier;
            Key = key;
        }

        public override int GetHashCode()
        {
            // Combines modifier and key with a bitwise AND after shifting the key left by 2.
            return (int)Modifier & ((int)Key << 2);
        }

        public override bool Equals(object obj)
        {
            try
            {
                // Any object that is not a boxed Shortcut fails this unboxing cast. The caught
                // InvalidCastException then makes Equals return false.
                var s2 = (Shortcut)obj;
                return this == s2;
            }
            catch (InvalidCastException) { }
            return false;
        }

        public static bool operator ==(Shortcut s1, Shortcut s2)
        {
            return s1.Modifier == s2.Modifier
                && s1.Key == s2.Key;
        }

        public static bool operator !=(Shortcut s1, Shortcut s2)
        {
            return !(s1 == s2);
        }
    }
}
