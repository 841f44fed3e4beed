/*
 * Reflection and enum helpers added to the System namespace. They cover attribute lookups on an
 * object's runtime type, a recursive search down a control tree, value-based enum matching and a
 * string hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace System
{
    public static class Extensions
    {
        public static IEnumerable<TAttribute> GetAttributes<TAttribute>(this object sender, bool inherited) where TAttribute : class
        {
            // Returns an empty sequence rather than null when the type has no matching attribute,
            // while a null sender throws.
            if (sender == null)
                throw new ArgumentNullException("sender");

            var attributes = sender.GetType().GetCustomAttributes(typeof(TAttribute), inherited);
            if (attributes.Length == 0)
                return Enumerable.Empty<TAttribute>();

            return attributes.Cast<TAttribute>();
        }

        public static TAttribute GetAttribute<TAttribute>(this object sender) where TAttribute : class
        {
            // Includes inherited attributes by default.
            return GetAttribute<TAttribute>(sender, true);
        }

        public static TAttribute GetAttribute<TAttribute>(this object sender, bool inherited) where TAttribute : class
        {
            if (sender == null)
                throw new ArgumentNullException("sender");

            var attributes = sender.GetType().GetCustomAttributes(typeof(TAttribute), inherited);
            if (attributes.Length == 0)
                return null;

            // When several attributes match, the first one reflection returns is used, and no
            // match gives null.
            return (TAttribute)attributes[0];
        }

        public static TAttribute GetAttribute<TAttribute>(this Control control, bool inherited, bool parseChildren) where TAttribute : class
        {
            Control owningControl = null;
            // The owning control is discarded here. The ref overload reports which control carried
            // the attribute.
            return control.GetAttribute<TAttribute>(inherited, parseChildren, ref owningControl);
        }

        public static TAttribute GetAttribute<TAttribute>(this Control control, bool inherited, bool parseChildren, ref Control owningControl) where TAttribute : class
        {
            // Searches depth-first: the control itself, then each child's subtree in order,
            // stopping at the first hit. owningControl is set only when a match is found and
            // otherwise keeps its incoming value.
            var returnAtt = control.GetAttribute<TAttribute>(inherited);
            if (returnAtt == null)
            {
                // iterate through child controls
                foreach (Control childControl in control.Controls)
                {
                    returnAtt = childControl.GetAttribute<TAttribute>(inherited, parseChildren, ref owningControl);
                    if (returnAtt != null)
                    {
                        break;
                    }
                }
            }
            else
            {
                owningControl = control;
            }

            return returnAtt;
        }

        public static bool Is(this Enum enumerator, params Enum[] values)
        {
            // Compares by underlying numeric value, so flags are not tested bitwise and values
            // from different enum types with the same number match. For example, a value of 2
            // matches any candidate whose number is 2.
            Type enumType = Enum.GetUnderlyingType(enumerator.GetType());
            object value = Convert.ChangeType(enumerator, enumType);

            foreach (Enum matchValue in values)
            {
                if (value.Equals(Convert.ChangeType(matchValue, enumType)))
                    return true;
            }
            return false;
        }

        public static bool IsNot(this Enum enumerator, params Enum[] values)
        {
            return !enumerator.Is(values);
        }

        public static string GetMD5Hash(this string value)
        {
            // Hashes the string's ASCII bytes with the default HashAlgorithm.Create() instance and
            // returns the raw hash bytes decoded back as ASCII text.
            HashAlgorithm algorithm = HashAlgorithm.Create();
            byte[] rawValue = algorithm.ComputeHash(Encoding.ASCII.GetBytes(value));
            return Encoding.ASCII.GetString(rawValue);
        }
    }
}
