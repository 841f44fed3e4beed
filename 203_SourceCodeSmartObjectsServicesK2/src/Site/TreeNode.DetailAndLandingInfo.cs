/*
 * Builds tree node detail and landing info records from the current rows of an IDataReader,
 * reading columns by name through GetValueOrDefault. GetEnumerable reads lazily: each Read call
 * happens only as the sequence is enumerated, so the reader must stay open until enumeration ends.
 * The caller still owns and disposes the reader. Landing info keeps its IDs nullable, while detail
 * reads a non-nullable ID.
 */
using System.Collections.Generic;
using System.Data;
using SourceCode.SmartObjects.Services.K2Management.Extensions;

namespace SourceCode.SmartObjects.Services.K2Management.Site
{
    public class TreeNodeDetail
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public string Route { get; set; }
        public string Path { get; set; }

        /// <summary>
        /// Reads only the reader's current row, so Read must already have returned true.
        /// </summary>
        internal static TreeNodeDetail Create(IDataReader reader)
        {
            return new TreeNodeDetail()
            {
                ID = reader.GetValueOrDefault<long>("ID"),
                Name = reader.GetValueOrDefault<string>("Name"),
                DisplayName = reader.GetValueOrDefault<string>("DisplayName"),
                Description = reader.GetValueOrDefault<string>("Description"),
                Image = reader.GetValueOrDefault<string>("Image"),
                Route = reader.GetValueOrDefault<string>("Route"),
                Path = reader.GetValueOrDefault<string>("Path"),
            };
        }

        /// <summary>
        /// Each row is consumed as the sequence advances. Enumerating the same sequence twice
        /// continues from the reader's current position instead of restarting.
        /// </summary>
        internal static IEnumerable<TreeNodeDetail> GetEnumerable(IDataReader reader)
        {
            while (reader.Read())
            {
                yield return Create(reader);
            }
        }
    }
    public class TreeNodeLandingInfo
    {
        public long? TreeNodeID { get; set; }
        public string Description { get; set; }
        public long? LargeIconID { get; set; }
        public long? RouteID { get; set; }

        internal static TreeNodeLandingInfo Create(IDataReader reader)
        {
            return new TreeNodeLandingInfo()
            {
                TreeNodeID = reader.GetValueOrDefault<long?>("TreeNodeID"),
                Description = reader.GetValueOrDefault<string>("Description"),
                LargeIconID = reader.GetValueOrDefault<long?>("LargeIconID"),
                RouteID = reader.GetValueOrDefault<long?>("RouteID"),
            };
        }
        /// <summary>
        /// Yields one record per row as it is enumerated, so it follows the same one-pass rules as
        /// the detail sequence.
        /// </summary>
        internal static IEnumerable<TreeNodeLandingInfo> GetEnumerable(IDataReader reader)
        {
            while (reader.Read())
            {
                yield return Create(reader);
            }
        }
    }
}
