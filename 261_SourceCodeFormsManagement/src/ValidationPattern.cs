/*
 * Holds one named pattern with its message, example and flags, and moves it between an ArchiveX
 * stream and database rows. Load and Save handle the fields in one fixed order, and Read gathers
 * rows into a ValidationPatternCollection.
 */
namespace SourceCode.Forms.Management
{
    using System;
    using System.Diagnostics;
    using System.Data;
    using SourceCode.Serialization;

    [DebuggerDisplay("{Name}, Pattern={Pattern}")]
    public class ValidationPattern
    {
        public ValidationPattern() { }

        /// <summary>
        /// Set only inside the assembly; the collection's inner store keys items by this Guid and
        /// by Name.
        /// </summary>
        public Guid Guid { get; internal set; }
        public string Name { get; set; }
        public string Pattern { get; set; }
        public string Message { get; set; }
        public string Example { get; set; }
        public int Flags { get; set; }

        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            // Fields are read in the order Save writes them, so a change to one method needs the
            // same change in the other.
            Guid = ax.GetGuid();
            Name = ax.GetString();
            Pattern = ax.GetString();
            Message = ax.GetString();
            Example = ax.GetString();
            // Flags is read only when the archive holds six or more entries, so older archives
            // without the value load with Flags left at zero.
            if (ax.Count > 5) { Flags = ax.GetInt32(); }
        }

        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            ax.AddGuid(Guid);
            ax.AddString(Name);
            ax.AddString(Pattern);
            ax.AddString(Message);
            ax.AddString(Example);
            // Flags is always written last, after the five fields Load reads unconditionally.
            ax.AddInt32(Flags);
        }

        internal static ValidationPatternCollection Read(IDataReader reader)
        {
            ThrowHelper.CheckNull("reader", reader);

            int guidIndex, nameIndex, patternIndex, messageIndex, exampleIndex, flagsIndex;
            guidIndex = reader.GetOrdinal("ID");
            nameIndex = reader.GetOrdinal("Name");
            patternIndex = reader.GetOrdinal("Pattern");
            messageIndex = reader.GetOrdinal("Message");
            exampleIndex = reader.GetOrdinal("Example");
            flagsIndex = reader.GetOrdinal("Flags");

            // The collection comes from a ValidationPatternExplorer built with a null manager, and
            // Read fills and returns its ValidationPatterns.
            var vpe = new ValidationPatternExplorer(null);
            var collection = vpe.ValidationPatterns;
            while (reader.Read())
            {
                var item = new ValidationPattern();

                // A null column leaves the property at its default, so a null Flags gives zero and
                // null strings stay null.
                if (!reader.IsDBNull(guidIndex)) { item.Guid = reader.GetGuid(guidIndex); }
                if (!reader.IsDBNull(nameIndex)) { item.Name = reader.GetString(nameIndex); }
                if (!reader.IsDBNull(patternIndex)) { item.Pattern = reader.GetString(patternIndex); }
                if (!reader.IsDBNull(messageIndex)) { item.Message = reader.GetString(messageIndex); }
                if (!reader.IsDBNull(exampleIndex)) { item.Example = reader.GetString(exampleIndex); }
                if (!reader.IsDBNull(flagsIndex)) { item.Flags = reader.GetInt32(flagsIndex); }

                collection.Add(item);
            }

            return collection;
        }
    }
}
