/*
 * Holds policy data identified by GUIDs and round-trips it through ArchiveX: SerializeAx writes
 * the fields with Save, and DeserializeAx reads them back with Load. The byte layout is simply the
 * order of the Add and Get calls, so Save and Load must list the fields in the same order.
 * SmoSchema and AclDisplayTemplate are not in that layout, so a round trip leaves them unset.
 */
namespace SourceCode.SmartObjects.Services.SmartBox.Management
{
    using System;

    public class Policy
    {
        public Guid PolicyGuid { get; set; }

        public Guid SmartObjectGuid { get; set; }

        public Guid SmartBoxGuid { get; set; }

        public string SmoSchema { get; internal set; }

        public string Moniker { get; set; }

        public bool Enabled { get; set; }

        public bool IsSmartObjectSecured { get; set; }

        internal string AclDisplayTemplate { get; set; }

        public DateTime CreatedDate { get; set; }

        public string CreatedBy { get; set; }

        public DateTime ModifiedDate { get; set; }

        public string ModifiedBy { get; set; }

        internal static Policy DeserializeAx(byte[] serAx)
        {
            // A null or empty buffer gives null rather than an empty Policy.
            if (serAx == null || serAx.Length == 0)
            {
                return null;
            }

            var axTemp = new Serialization.ArchiveX(serAx);
            axTemp.Update();

            var newPolicy = new Policy();
            newPolicy.Load(axTemp);

            return newPolicy;
        }

        internal byte[] SerializeAx()
        {
            var axTemp = new Serialization.ArchiveX();

            Save(axTemp);
            axTemp.Update();

            // Only the first Size bytes are copied, so any part of Buffer beyond Size is left out
            // of the result.
            var tmpArray = new byte[axTemp.Size];
            Buffer.BlockCopy(axTemp.Buffer, 0, tmpArray, 0, axTemp.Size);
            return tmpArray;
        }

        private void Load(Serialization.ArchiveX ax)
        {
            if (ax == null)
            {
                throw new ArgumentNullException("ax");
            }

            // The read order must mirror Save: three GUIDs, Moniker, two flags, then the created
            // and the modified date-and-user pairs.
            PolicyGuid = ax.GetGuid();
            SmartObjectGuid = ax.GetGuid();
            SmartBoxGuid = ax.GetGuid();
            Moniker = ax.GetString();
            Enabled = ax.GetBool();
            IsSmartObjectSecured = ax.GetBool();
            CreatedDate = ax.GetDateTime();
            CreatedBy = ax.GetString();
            ModifiedDate = ax.GetDateTime();
            ModifiedBy = ax.GetString();
        }

        private void Save(Serialization.ArchiveX ax)
        {
            if (ax == null)
            {
                throw new ArgumentNullException("ax");
            }

            ax.AddGuid(PolicyGuid);
            ax.AddGuid(SmartObjectGuid);
            ax.AddGuid(SmartBoxGuid);
            ax.AddString(Moniker);
            ax.AddBool(Enabled);
            ax.AddBool(IsSmartObjectSecured);
            ax.AddDateTime(CreatedDate);
            ax.AddString(CreatedBy);
            ax.AddDateTime(ModifiedDate);
            ax.AddString(ModifiedBy);
        }
    }
}
