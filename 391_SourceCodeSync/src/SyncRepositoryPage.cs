/*
 * Carries one provider instance's identity together with a list of instructions and a state
 * string, and SetState replaces both. SyncController builds a new page for each instruction flush
 * and reuses a single page for state-only flushes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Sync.Enums;
using SourceCode.Sync.Interfaces;

namespace SourceCode.Sync
{
    /// <summary>
    /// A page of instructions used by a sync provider.
    /// </summary>
    public class SyncRepositoryPage
    {
        /// <summary />
        public string ProviderName { get; set; }
        /// <summary />
        public ProviderType ProviderType { get; set; }
        /// <summary />
        public string ProviderInstanceName { get; set; }

        /// <summary />
        public int InstructionCount => Instructions?.Count ?? 0;

        /// <summary />
        public IList<ISyncInstruction> Instructions { get; private set; } = new List<ISyncInstruction>();

        /// <summary />
        public string State { get; private set; }

        /// <summary />
        public SyncRepositoryPage(string providerName, string providerInstanceName, ProviderType providerType)
        {
            // Only the provider name has to be non-blank; the instance name may be null.
            if (string.IsNullOrWhiteSpace(providerName))
            {
                throw new ArgumentException(nameof(providerName));
            }
            ProviderName = providerName;
            ProviderInstanceName = providerInstanceName;
            ProviderType = providerType;
        }

        /// <summary />
        public void SetState(IList<ISyncInstruction> instructions, string state)
        {
            // Every entry is checked before anything is cleared, so a list that contains null
            // throws and leaves the page unchanged.
            if (instructions != null)
            {
                if (instructions.Any(i => i == null))
                {
                    throw new ArgumentException(nameof(instructions));
                }
            }

            Instructions?.Clear();

            if (instructions != null)
            {
                // Items are copied into the page's own list, so SyncController clearing its
                // instruction list after this call does not empty the page. A null list only
                // empties the page, as in a state-only flush.
                for (int i = 0; i < instructions.Count; i++)
                {
                    Instructions?.Add(instructions[i]);
                }
            }

            State = state;
        }
    }
}
