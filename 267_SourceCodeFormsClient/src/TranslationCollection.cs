/*
 * A list of translation keys that Load replaces with entries from an archive: an Int32 count
 * followed by three strings per entry.
 */
using SourceCode.Serialization;
using System;
using System.Collections.Generic;
using System.Text;

namespace SourceCode.Forms.Client
{
    public sealed class TranslationCollection : List<TranslationKey>
    {
        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            Clear();

            int count = ax.GetInt32();
            for (int index = 0; index < count; index++)
            {
                // C# evaluates arguments left to right, so the strings are read as key, value,
                // then direction.
                Add(new TranslationKey(
                    ax.GetString(),
                    ax.GetString(),
                    ax.GetString())
                );
            }
        }
    }
}
