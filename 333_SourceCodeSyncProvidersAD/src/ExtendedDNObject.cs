/*
 * Holds the GUID, SID and distinguished name of a directory object. These come either from an
 * extended DN string or from values supplied by the caller. The extended-DN form looks like
 * "<GUID=g>;<SID=s>;CN=x,DC=y": the string is split on ";" and each part is matched by its prefix.
 * SyncKey is derived only from the GUID and cached on first read. An object whose GUID could not
 * be parsed gets SyncKey.Empty.
 */
using SourceCode.Sync.Providers.AD.Interfaces;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Security.Principal;

namespace SourceCode.Sync.Providers.AD
{
    internal class ExtendedDNObject
    {
        private ExtendedDNObject()
        {
        }

        /// <summary>
        /// Rejects null or empty input with ArgumentNullException. Input without ";" passes this
        /// check but sets nothing, so ObjectGuid stays default and SyncKey becomes Empty.
        /// </summary>
        public ExtendedDNObject(string extendedDNString) : this()
        {
            if (string.IsNullOrEmpty(extendedDNString))
            {
                throw new ArgumentNullException(nameof(extendedDNString));
            }

            Parse(extendedDNString);
        }

        /// <summary>
        /// All three values are required, and an empty Guid is rejected with ArgumentNullException
        /// like the null checks. RelationshipObject relies on this constructor, so ObjectSid is
        /// never null there.
        /// </summary>
        public ExtendedDNObject(Guid objectGuid, SecurityIdentifier objectSid, string distinguishedName) : this()
        {
            if (objectGuid == default)
            {
                throw new ArgumentNullException(nameof(objectGuid));
            }

            if (string.IsNullOrWhiteSpace(distinguishedName))
            {
                throw new ArgumentNullException(nameof(distinguishedName));
            }

            this.ObjectGuid = objectGuid;
            this.ObjectSid = objectSid ?? throw new ArgumentNullException(nameof(objectSid));
            this.DistinguishedName = distinguishedName;
        }

        public Guid ObjectGuid
        {
            get;
            private set;
        }

        public SecurityIdentifier ObjectSid
        {
            get;
            private set;
        }

        public string DistinguishedName
        {
            get;
            private set;
        }

        public Sync.SyncKey SyncKey
        {
            get
            {
                if (_syncKey == null)
                {
                    // A default GUID maps to SyncKey.Empty rather than to a key built from
                    // all-zero bytes.
                    _syncKey = this.ObjectGuid != default ? this.ObjectGuid.CreateSyncKey() : Sync.SyncKey.Empty;
                }

                return _syncKey;
            }
        }

        private void Parse(string extendedDNString)
        {
            string guidStart = "<GUID=";
            string sidStart = "<SID=";

            // Only semicolon-separated input is parsed. A plain DN such as "CN=x,DC=y" leaves all
            // three properties unset, including DistinguishedName.
            if (extendedDNString.Contains(";"))
            {
                List<string> sections = extendedDNString.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList<string>();

                string guidString = sections.FirstOrDefault(x => x.StartsWith(guidStart));

                if (guidString != null)
                {
                    // Example: "<GUID=g>" loses ">" to become "<GUID=g", and splitting on "="
                    // gives ["<GUID", "g"]. Only a two-part result is used. If the value fails
                    // Guid.TryParse, ObjectGuid stays default with no error.
                    string[] guidSegments = guidString.Replace(">", string.Empty).Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);

                    if (guidSegments.Length == 2)
                    {
                        if (Guid.TryParse(guidSegments[1], out Guid guid))
                        {
                            this.ObjectGuid = guid;
                        }
                    }

                    // Removing the matched GUID and SID parts leaves the DN as the first remaining
                    // section.
                    sections.Remove(guidString);
                }

                string sidString = sections.FirstOrDefault(x => x.StartsWith(sidStart));

                if (sidString != null)
                {
                    string[] sidSegments = sidString.Replace(">", string.Empty).Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);

                    if (sidSegments.Length == 2)
                    {
                        // Unlike the GUID branch there is no try-parse here, so a malformed SID
                        // string makes the SecurityIdentifier constructor throw and aborts
                        // parsing.
                        this.ObjectSid = new SecurityIdentifier(sidSegments[1]);
                    }

                    sections.Remove(sidString);
                }

                this.DistinguishedName = sections.FirstOrDefault();
            }
        }

        #region Declarations
        private Sync.SyncKey _syncKey;
        #endregion
    }
}
