/*
 * Data holder that names an entity, its primary and foreign keys, and the same three items for its
 * partner in an association.
 */
using Newtonsoft.Json;

namespace SmartObjectService.Web.OData
{
    public class NavigationInfo
    {
        public string PartnerEntityName { get; set; }
        public string PartnerPrimaryKey { get; set; }
        public string PartnerForeignKey { get; set; }

        public string EntityName { get; set; }
        public string PrimaryKeyName { get; set; }
        public string ForeignKeyName { get; set; }
    }
}
