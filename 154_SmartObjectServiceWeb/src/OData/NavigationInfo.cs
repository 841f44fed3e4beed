namespace SmartObjectService.Web.OData {
    /// <summary>
    /// The partner and self navigation info related to a <see cref="Microsoft.Data.Edm.Library.EdmNavigationProperty"/>
    /// </summary>
    public class NavigationInfo {

        /// <summary>
        /// The associated/partner smartobject
        /// </summary>
        public string PartnerEntityName { get; set; }

        /// <summary>
        /// The partner's primary smartobject property
        /// </summary>
        public string PartnerPrimaryKey { get; set; }

        /// <summary>
        /// The partner's 'foreign key' smartobject property
        /// </summary>
        public string PartnerForeignKey { get; set; }

        /// <summary>
        /// The SmartObject's name
        /// </summary>
        public string EntityName { get; set; }

        /// <summary>
        /// The SmartObject's primary key
        /// </summary>
        public string PrimaryKeyName { get; set; }

        /// <summary>
        /// The SmartObject's 'foreign key'
        /// </summary>
        public string ForeignKeyName { get; set; }

    }
}
