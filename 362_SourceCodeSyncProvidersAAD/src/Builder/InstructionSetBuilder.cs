/*
 * Gathers the sync instructions for one batch: an identity builder per SyncKey and link
 * instructions per key and link type, keeping a running instruction count as they are added.
 * BuildSets then flattens this state into the public IdentityInstructions, LinkInstructions and
 * PropertyInstructions lists, attaching manager keys taken from Manager links to the identities
 * they name. After BuildSets, WithIdentity throws until Reset clears the lists, dictionaries,
 * counter and built flag so the instance can be reused. Instances are made through Create.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using SourceCode.Sync.Enums;
using SourceCode.Sync.Identity;
using SourceCode.Sync.Identity.Enums;

namespace SourceCode.Sync.Providers.AAD.Builder
{
    [DebuggerDisplay("Count = {Count}")]
    internal sealed class InstructionSetBuilder
    {
        private readonly IDictionary<SyncKey, IdentityBuilder> _identityBuilders;
        private readonly IDictionary<SyncKey, IDictionary<LinkType, LinkInstruction>> _linkBuilders;
        /// <summary>
        /// The identity dictionary's SyncRoot guards both dictionaries, since WithIdentity and
        /// AddLink lock this same object.
        /// </summary>
        private readonly object _lock;

        /// <summary>
        /// Updated with Interlocked because the IdentityBuilder callback increments it while
        /// holding that builder's lock, not this one.
        /// </summary>
        private int _count;
        private bool _isBuilt;

        public string DeltaLink { get; set; }
        public string NextLink { get; set; }
        public int Count => _count;

        public List<IdentityInstruction> IdentityInstructions { get; set; }
        public List<LinkInstruction> LinkInstructions { get; set; }
        public List<PropertyInstruction> PropertyInstructions { get; set; }

        public Dictionary<string, Dictionary<string, HashSet<string>>> MappedAADProperties { get; private set; }

        public bool SkippedDeletedObjects { get; set; }

        private InstructionSetBuilder(Dictionary<string, Dictionary<string, HashSet<string>>> mappedAADProperties)
        {
            IdentityInstructions = new List<IdentityInstruction>();
            LinkInstructions = new List<LinkInstruction>();
            PropertyInstructions = new List<PropertyInstruction>();
            MappedAADProperties = mappedAADProperties;

            _identityBuilders = new Dictionary<SyncKey, IdentityBuilder>();
            _lock = ((System.Collections.ICollection)_identityBuilders).SyncRoot;
            _linkBuilders = new Dictionary<SyncKey, IDictionary<LinkType, LinkInstruction>>();
        }

        public IdentityBuilder WithIdentity(SyncKey key)
        {
            if (!key.HasValue)
            {
                throw new ArgumentException("Must have a value.", nameof(key));
            }

            if (_isBuilt)
            {
                ThrowReadonly();
            }

            lock (_lock)
            {
                // Repeated calls with the same key return the same builder, so all properties for
                // one identity land together; only a new key raises the count.
                if (_identityBuilders.TryGetValue(key, out var identityBuilder))
                {
                    return identityBuilder;
                }

                identityBuilder = new IdentityBuilder(IncrementInstructionCount);
                _identityBuilders.Add(key, identityBuilder);

                IncrementInstructionCount();
                return identityBuilder;
            }
        }

        // Will ignore adding existing pairs
        // Will merge Group LinkedKeys
        public void AddLink(LinkInstruction link)
        {
            lock (_lock)
            {
                // First case: no links yet for this key, so a new per-type map is stored holding
                // just this instruction.
                if (!_linkBuilders.TryGetValue(link.Key, out var existingMemberLinkInstructions))
                {
                    Dictionary<LinkType, LinkInstruction> data = new Dictionary<LinkType, LinkInstruction>() { [link.LinkType] = link };
                    _linkBuilders.Add(link.Key, data);
                    IncrementInstructionCount();
                    return;
                }

                if (!existingMemberLinkInstructions.TryGetValue(link.LinkType, out var existingLinkInstruction))
                {
                    // we have an exists LinkInstruction for a particular user but the instruction doesn't contain the linkType we are adding
                    existingMemberLinkInstructions[link.LinkType] = link;
                    IncrementInstructionCount();
                    return;
                }

                // Third case: the key and link type already exist, so the linked keys are unioned,
                // dropping duplicates, into a new instruction that keeps the existing key, type
                // and sync operation; the count still rises by one although no entry is added.
                var hashSet = new HashSet<SyncKey>(existingLinkInstruction.LinkedKeys);
                hashSet.UnionWith(link.LinkedKeys);
                existingMemberLinkInstructions[link.LinkType] = new LinkInstruction(existingLinkInstruction.Key, existingLinkInstruction.LinkType,
                                                                                    existingLinkInstruction.SyncOperation, hashSet);
                IncrementInstructionCount();
            }
        }

        public void BuildSets(bool skipDeleted)
        {
            // Maps the StringValue of each key listed in a Manager link to that link's own Key;
            // SyncKey.Empty marks a cleared manager.
            var managers = new Dictionary<string, SyncKey>();
            SkippedDeletedObjects = false;
            _isBuilt = true;

            foreach (var pair in _linkBuilders)
            {
                foreach (var item in pair.Value)
                {
                    var linkInstruction = item.Value;
                    // Only Member and Manager links are handled; any other link type is left out
                    // of every output list.
                    switch (linkInstruction.LinkType)
                    {
                        case LinkType.Member:
                            LinkInstructions.Add(linkInstruction);
                            break;

                        case LinkType.Manager:
                            foreach (var linkedKey in linkInstruction.LinkedKeys)
                            {
                                // An enabled link with Key A listing X sets X to A. A disabled
                                // link from B listing X leaves A in place, while a disabled link
                                // from A clears X to Empty, and a disabled link for an X not yet
                                // seen records Empty. The result therefore depends on the order in
                                // which the link dictionary is enumerated.
                                if (linkInstruction.Enabled)
                                {
                                    managers[linkedKey.StringValue] = linkInstruction.Key;
                                }
                                else
                                {
                                    if (managers.ContainsKey(linkedKey.StringValue))
                                    {
                                        if (managers[linkedKey.StringValue].Equals(linkInstruction.Key))
                                        {
                                            managers[linkedKey.StringValue] = SyncKey.Empty;
                                        }
                                    }
                                    else
                                    {
                                        managers[linkedKey.StringValue] = SyncKey.Empty;
                                    }
                                }
                            }
                            break;
                    }
                }
            }

            foreach (var pair in _identityBuilders)
            {
                var key = pair.Key;
                var identityBuilder = pair.Value;
                var identityType = identityBuilder.IdentityType;
                // An unset status becomes the enum's default value.
                var status = identityBuilder.Status.GetValueOrDefault();
                IdentityInstruction identityInstruction;

                // Deleted identities are dropped before any instruction is made, and the flag,
                // reset at the start of this call, tells the caller something was skipped.
                if (skipDeleted && status == IdentityStatus.Deleted)
                {
                    SkippedDeletedObjects = true;
                    continue;
                }

                // An identity without properties gets empty strings and null core properties; its
                // IdentityType must still be set, since Value on an unset nullable throws
                // InvalidOperationException.
                if (identityBuilder.PropertyCount <= 0)
                {
                    identityInstruction = new IdentityInstruction(key, string.Empty, string.Empty, string.Empty, string.Empty, null, identityType.Value, status);
                }
                else
                {
                    // Build also marks this identity builder as built; the parsed user name
                    // becomes both the name argument and the Name property.
                    var properties = identityBuilder.Build(out var coreProperties, out var userName);

                    // Every property, core or not, goes into a single Create property instruction
                    // for the key.
                    PropertyInstructions.Add(new PropertyInstruction(key, SyncOperation.Create, properties));
                    identityInstruction = new IdentityInstruction(key, userName, coreProperties, identityType.Value, status) { Name = userName };
                }

                // ManagerKey is set only when a Manager link named this identity, and may be
                // SyncKey.Empty when it was cleared.
                if (managers.ContainsKey(key.StringValue))
                {
                    identityInstruction.ManagerKey = managers[key.StringValue];
                }

                // The output lists are appended to and never cleared here; Reset is what empties
                // them between runs.
                IdentityInstructions.Add(identityInstruction);
            }
        }

        #region Helper methods
        public static InstructionSetBuilder Create(Dictionary<string, Dictionary<string, HashSet<string>>> mappedAADProperties)
        {
            return new InstructionSetBuilder(mappedAADProperties);
        }

        /// <summary>
        /// SkippedDeletedObjects, DeltaLink, NextLink and MappedAADProperties are left untouched.
        /// </summary>
        public void Reset()
        {
            IdentityInstructions.Clear();
            LinkInstructions.Clear();
            PropertyInstructions.Clear();
            _count = 0;

            _identityBuilders.Clear();
            _linkBuilders.Clear();

            _isBuilt = false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void IncrementInstructionCount()
        {
            Interlocked.Increment(ref _count);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void ThrowReadonly()
        {
            throw new InvalidOperationException($"{nameof(InstructionSetBuilder)} is readonly");
        }
        #endregion
    }
}
