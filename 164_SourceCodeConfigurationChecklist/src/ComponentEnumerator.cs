using System;
using System.Collections.Generic;

namespace SourceCode.Configuration.Checklist
{
    internal static class ComponentEnumerator
    {
        /// <summary>
        /// Enumerates through the enum's items, inspecting what is on and off.
        /// This enum must have values that are AND'able.
        /// </summary>
        internal static string[] EnumComponents(Type type, int value)
        {
            var list = new List<string>();

            foreach (string name in Enum.GetNames(type))
            {
                // A zero-valued member always passes the AND test, so it is listed for any value.
                int val = (int)Enum.Parse(type, name);

                if ((value & val) == val)
                    list.Add(name);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Enumerates enum and returns the minimum instll components.
        /// This enum must have values that are AND'able.
        /// </summary>
        internal static string[] EnumComponentsMinimal(Type type, int value)
        {
            var list = new List<int>();

            foreach (int val in Enum.GetValues(type))
            {
                if (!(list.Contains(val)))
                    list.Add(val);
            }

            // Values are tried largest first and each match clears its bits, so a combined member
            // is reported instead of its parts. For example, with A=1, B=2 and AB=3, a value of 3
            // gives only "AB". Duplicate values are tried once, and Enum.GetName picks one of the
            // aliases.
            list.Sort();
            list.Reverse();

            var listFiltered = new List<string>();

            foreach (int val in list)
            {
                if ((value & val) == val)
                {
                    listFiltered.Add(Enum.GetName(type, val));
                    value = value & (~(val));
                }
            }

            return listFiltered.ToArray();
        }
    }
}
