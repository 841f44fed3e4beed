/*
 * Reconciles a destination list with a source list in place. Items missing from source are
 * removed, items found in both are passed to the optional merge callback, and new source items are
 * appended in source order. Example: dest [A,B,C] and source [B,D] give [B,D], with B merged.
 */
namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal static class Extensions {
        public static void Merge<T>(this IList<T> dest, IList<T> source, Action<T, T> merge = null) {
            if (source == null)
                return;
            var set = new HashSet<T>(source);
            for (int i = 0; i < dest.Count; i++) {
                T cur = dest[i];
                if (set.Contains(cur)) {
                    set.Remove(cur);
                    if (merge != null)
                        merge(cur, source[source.IndexOf(cur)]);
                }
                else {
                    // Decrementing i keeps the loop on the element that shifted into the removed
                    // slot.
                    dest.RemoveAt(i--);
                }
            }
            for (int i = 0; i < source.Count; i++) {
                T cur = source[i];
                if (set.Contains(cur))
                    dest.Add(cur);
            }
        }
    }
}
