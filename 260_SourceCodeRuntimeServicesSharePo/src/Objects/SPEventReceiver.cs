/*
 * Describes one event receiver registration and gives it value equality over all its properties.
 * The typed Equals compares every field, and the object override routes to it for any
 * ISPEventReceiver. GetHashCode mixes the same nine fields, so objects equal under Equals hash
 * alike.
 */
using System;
using STA = SourceCode.Runtime.Services.SharePoint.Interfaces;

namespace SourceCode.Runtime.Services.SharePoint.Objects
{
    [Serializable()]
    public class SPEventReceiver : STA.ISPEventReceiver, IEquatable<STA.ISPEventReceiver>
    {
        public Guid Id { get; set; }
        public Guid HostId { get; set; }
        public Guid SiteId { get; set; }
        public string Name { get; set; }
        public string EventReceiverURL { get; set; }
        public string Synchronization { get; set; }
        public int SequenceNumber { get; set; }
        public int EventType { get; set; }
        public STA.ISPList List { get; set; }

        /// <summary>
        /// Strings compare ordinally and null-safely. List goes through object.Equals, so two null
        /// lists match; otherwise the list's own Equals decides. All nine checks run before the
        /// results are combined.
        /// </summary>
        public bool Equals(STA.ISPEventReceiver eventReceiver)
        {
            if (eventReceiver == null)
            {
                return false;
            }

            bool condition1 = Id.Equals(eventReceiver.Id);
            bool condition2 = HostId.Equals(eventReceiver.HostId);
            bool condition3 = SiteId.Equals(eventReceiver.SiteId);
            bool condition4 = string.Equals(Name, eventReceiver.Name);
            bool condition5 = string.Equals(EventReceiverURL, eventReceiver.EventReceiverURL);
            bool condition6 = string.Equals(Synchronization, eventReceiver.Synchronization);
            bool condition7 = SequenceNumber.Equals(eventReceiver.SequenceNumber);
            bool condition8 = EventType.Equals(eventReceiver.EventType);
            bool condition9 = object.Equals(List, eventReceiver.List);

            return condition1 && condition2 && condition3 && condition4 && condition5 && condition6 && condition7 && condition8 && condition9;
        }

        /// <summary>
        /// An ISPEventReceiver of another class can still compare equal, since only interface
        /// members are read.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return obj is STA.ISPEventReceiver && Equals(obj as STA.ISPEventReceiver);
        }

        /// <summary>
        /// Null strings and a null list contribute 0. The value comes from settable properties, so
        /// changing one while the object is a hash set entry or dictionary key leaves it under a
        /// stale hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode() ^
                HostId.GetHashCode() ^
                SiteId.GetHashCode() ^
                (Name == null ? 0 : Name.GetHashCode()) ^
                (EventReceiverURL == null ? 0 : EventReceiverURL.GetHashCode()) ^
                (Synchronization == null ? 0 : Synchronization.GetHashCode()) ^
                SequenceNumber.GetHashCode() ^
                EventType.GetHashCode() ^
                (List == null ? 0 : List.GetHashCode());
        }
    }
}
