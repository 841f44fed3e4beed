/*
 * Holds an identity's display name, type and Fqn. Lists of these are serialized through ArchiveX
 * as an Int32 count followed by each entry's fields in Save order.
 */
namespace SourceCode.SmartObjects.Services.SmartBox.Management
{
    using System.Collections.Generic;
    using System.Linq;
    using Hosting.Server.Interfaces;
    using Serialization;

    public class PolicyAccess
    {
        public string DisplayName { get; set; }

        public IdentityType IdentityType { get; set; }

        public string Fqn { get; set; }

        public void Save(ArchiveX archiveX)
        {
            archiveX.AddString(DisplayName);
            // The enum is stored as its Int32 value, so renumbering IdentityType would change how
            // stored data reads back.
            archiveX.AddInt32((int)IdentityType);
            archiveX.AddString(Fqn);
        }

        public void Load(ArchiveX archiveX)
        {
            DisplayName = archiveX.GetString();
            IdentityType = (IdentityType)archiveX.GetInt32();
            Fqn = archiveX.GetString();
        }

        public static byte[] SerializeArray(IEnumerable<PolicyAccess> items)
        {
            // Null and empty input both give an empty array, which DeserializeArray turns back
            // into an empty list.
            if (items == null)
            {
                return new byte[0];
            }

            // The items are enumerated twice, once by Count and once by the loop, so they must
            // yield the same entries both times for the count prefix to match.
            var count = items.Count();

            if (count == 0)
            {
                return new byte[0];
            }

            var axTemp = new ArchiveX();
            axTemp.AddInt32(count);

            foreach (var item in items)
            {
                item.Save(axTemp);
            }

            axTemp.Update();
            var tmpArray = new byte[axTemp.Size];
            System.Buffer.BlockCopy(axTemp.Buffer, 0, tmpArray, 0, axTemp.Size);
            return tmpArray;
        }

        public static IEnumerable<PolicyAccess> DeserializeArray(byte[] axArray)
        {
            var items = new List<PolicyAccess>();

            if (axArray == null || axArray.Length == 0)
            {
                return items;
            }

            var axTemp = new ArchiveX(axArray);
            axTemp.Update();

            // The leading count says how many entries follow, and each Load reads one entry's
            // three fields in order.
            var count = axTemp.GetInt32();

            for (int i = 0; i < count; i++)
            {
                var item = new PolicyAccess();
                item.Load(axTemp);
                items.Add(item);
            }

            return items;
        }
    }
}
