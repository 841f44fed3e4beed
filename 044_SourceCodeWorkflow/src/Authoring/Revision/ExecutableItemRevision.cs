/*
 * Represents one executable part of a workflow element (a rule, action, event or line item)
 * identified by name, type and two 16-byte hashes, and compares it with its counterpart. Compare
 * records the item as modified at the first difference it finds and removes the item's parent from
 * the identical list. That is why every parent adds itself to the identical list before comparing
 * its items.
 */
using System;
using System.Collections.Generic;
using SourceCode.Framework;
using System.Security.Cryptography;

namespace SourceCode.Workflow.Authoring.Revision
{
    public class ExecutableItemRevision : IRevision
    {
        internal string m_Name;
        internal ExecutableItemType m_Type;

        /// <summary>
        /// Allocated at 16 bytes on construction; CompareByteArray reads as many bytes as the
        /// source array holds.
        /// </summary>
        internal byte[] m_CodeFilesHash = new byte[16];
        internal byte[] m_SettingsHash = new byte[16];

        internal IRevision m_Parent;

        internal ExecutableItemRevision(IRevision parent, ExecutableItemType type)
        {
            m_Parent = parent;
            m_Type = type;
        }

        public IRevision Parent
        {
            get
            {
                return m_Parent;
            }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        public ExecutableItemType Type
        {
            get
            {
                return m_Type;
            }
        }

        public byte[] CodeFilesHash
        {
            get { return m_CodeFilesHash; }
        }

        public byte[] SettingsHash
        {
            get { return m_SettingsHash; }
        }

        /// <summary>
        /// Walks the length of source and returns false at the first differing byte.
        /// </summary>
        private bool CompareByteArray(byte[] source, byte[] dest)
        {
            for (int i = 0; i < source.Length; i++)
            {
                if (source[i] != dest[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks run in the order name, code files hash, settings hash, type, and the else-if
        /// chain records the item once even when several differ. When nothing differs the item goes
        /// into no list. Example: same name and code hash but one differing settings byte gives one
        /// modified entry and a demoted parent.
        /// </summary>
        public void Compare(RevisionResult result, ExecutableItemRevision destRevision)
        {
            // Unlike the parent classes, a name difference here is a modification, not an error,
            // because items are paired by their role, not by name.
            if (String.Compare(Name, destRevision.Name, true) != 0)
            {
                result.m_ModifiedItems.Add(this);
                result.m_IdenticalItems.Remove(this.Parent);
            }
            else if (!CompareByteArray(CodeFilesHash, destRevision.CodeFilesHash))
            {
                result.m_ModifiedItems.Add(this);
                result.m_IdenticalItems.Remove(this.Parent);
            }
            else if (!CompareByteArray(SettingsHash, destRevision.SettingsHash))
            {
                result.m_ModifiedItems.Add(this);
                result.m_IdenticalItems.Remove(this.Parent);
            }
            else if (Type != destRevision.Type)
            {
                result.m_ModifiedItems.Add(this);
                result.m_IdenticalItems.Remove(this.Parent);
            }
        }
    }
}
