// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class Room : Place
    {
        public string EmailAddress { get; set; }

        public string Nickname { get; set; }

        public string Building { get; set; }

        public string FloorLabel { get; set; }

        public int? FloorNumber { get; set; }

        public int? Capacity { get; set; }

        /// <summary>
        /// This is a string here, while Graph uses the BookingType enum.
        /// </summary>
        public string BookingType { get; set; }

        public bool? IsWheelChairAccessible { get; set; }
    }
}
