namespace SourceCode.SmartObjects.ServiceBrokerStore.Tools.Publish
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using SourceCode.Data;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.ServiceBrokerStore;

    /// <summary>
    /// Class PublishDataTable.
    /// Implements the <see cref="System.Data.DataTable" />
    /// </summary>
    /// <seealso cref="System.Data.DataTable" />
    [DesignerCategory("Code")]
    class PublishDataTable : DataTable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PublishDataTable" /> class.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="tableType">Type of the table.</param>
        public PublishDataTable(string tableName, string tableType) : this(tableName, tableType, false) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PublishDataTable" /> class.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="tableType">Type of the table.</param>
        /// <param name="hasParent">if set to <c>true</c> [has parent].</param>
        public PublishDataTable(string tableName, string tableType, bool hasParent) : base(tableName)
        {
            // TableType is the database table-type name handed to DbArrayValue.FromTable, so it
            // must match a type that exists on the server.
            this.TableType = tableType;
            // Every table gets an InternalIdentifier column so that rows in child tables can point
            // back to a parent row by Guid.
            base.Columns.Add(Constants.TableColumnName.InternalID, typeof(Guid));
            if(hasParent)
            {
                // Only child tables carry InternalParentIdentifier; a row of a table built without
                // it has no parent link.
                base.Columns.Add(Constants.TableColumnName.InternalParentID, typeof(Guid));
            }
        }

        /// <summary>
        /// Gets or sets the type of the table.
        /// </summary>
        /// <value>The type of the table.</value>
        public string TableType { get; set; }

        /// <summary>
        /// Converts to dbarrayvalue.
        /// </summary>
        /// <returns>DbArrayValue.</returns>
        public DbArrayValue ToDbArrayValue()
        {
            // The table is sent as a structured parameter named by TableType, so its columns must
            // line up with that type's columns.
            return DbArrayValue.FromTable(this.TableType, this);
        }

        /// <summary>
        /// Adds the row.
        /// </summary>
        /// <param name="dr">The dr.</param>
        /// <param name="parent">The parent.</param>
        /// <returns>Guid.</returns>
        public Guid AddRow(DataRow dr, Guid parent)
        {
            // Indexing a column name the table lacks throws ArgumentException rather than
            // returning null, so this overload needs a table built with hasParent set.
            if(dr[Constants.TableColumnName.InternalParentID] != null)
            {
                dr[Constants.TableColumnName.InternalParentID] = parent;
            }
            // The parent link is written before the row gets its own id and is added, so the row
            // is complete when it enters the table.
            return this.AddRow(dr);
        }

        /// <summary>
        /// Adds the row.
        /// </summary>
        /// <param name="dr">The dr.</param>
        /// <returns>Guid.</returns>
        public Guid AddRow(DataRow dr)
        {
            // A fresh Guid per row is what children use as their parent key; it is returned so the
            // caller can load children under it.
            var id = Guid.NewGuid();
            dr[Constants.TableColumnName.InternalID] = id;
            // Rows.Add throws if the row came from a different table, so the row must come from
            // this table's NewRow.
            this.Rows.Add(dr);
            return id;
        }
    }

    /// <summary>
    /// Class PublishData.
    /// Implements the <see cref="System.IDisposable" />
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    class PublishData : IDisposable
    {
        #region Fields
        /// <summary>
        /// The dispose flag.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// The underlying data set.
        /// </summary>
        DataSet _dataset = new DataSet("PublishData");
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PublishData" /> class.
        /// </summary>
        public PublishData()
        {
        }

        /// <summary>
        /// Access a published datatable by name.
        /// </summary>
        /// <param name="tableKeyName">Name of the table key.</param>
        /// <returns>PublishDataTable.</returns>
        /// <exception cref="System.ObjectDisposedException"></exception>
        public PublishDataTable this[string tableKeyName]
        {
            get
            {
                if(this.disposed)
                {
                    throw new ObjectDisposedException(this.GetType().FullName);
                }
                // This returns null when no table with that name exists yet, which is how the Load
                // methods decide to create one lazily.
                return this._dataset.Tables[tableKeyName] as PublishDataTable;
            }
        }

        /// <summary>
        /// Creates a data table.
        /// </summary>
        /// <param name="tableKeyName">Name of the table key.</param>
        /// <param name="tableType">Type of the table.</param>
        /// <param name="hasParent">if set to <c>true</c> [has parent].</param>
        /// <param name="columns">The columns.</param>
        /// <returns>PublishDataTable.</returns>
        private PublishDataTable CreateTable(string tableKeyName, string tableType, bool hasParent, params DataColumn[] columns)
        {
            var ptable = new PublishDataTable(tableKeyName, tableType, hasParent);
            ptable.Columns.AddRange(columns);
            // Adding a second table with the same name to the DataSet throws, which is why callers
            // look the table up before creating it.
            this._dataset.Tables.Add(ptable);
            return ptable;
        }

        /// <summary>
        /// Loads the specified serviceobject.
        /// </summary>
        /// <param name="serviceobject">The serviceobject.</param>
        /// <param name="serviceobjectxml">The serviceobjectxml.</param>
        /// <exception cref="System.ObjectDisposedException"></exception>
        /// <exception cref="System.ArgumentNullException">Attribute 'serviceobject' is null.</exception>
        public void Load(ServiceObject serviceobject, string serviceobjectxml)
        {
            if(this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
            if(serviceobject == null)
            {
                throw new ArgumentNullException(nameof(serviceobject));
            }

            // Publish the parent ServiceObject
            var parentKeyName = Constants.Table.ServiceObjects; // This is the key name for the ServiceObject table.
            // The table is created on first use and reused afterwards, so loading several service
            // objects gives one row each in a single shared table.
            var parentTable = this[parentKeyName] ?? this.CreateTable(parentKeyName, Constants.FullTableType.PublishServiceObject, false
                , new DataColumn(Constants.TableColumnName.ServiceObjectXML, typeof(string))
                , new DataColumn(Constants.TableColumnName.SystemName, typeof(string))
                , new DataColumn(Constants.TableColumnName.Version, typeof(string))
                , new DataColumn(Constants.TableColumnName.Active, typeof(bool)));
            
            var dr = parentTable.NewRow();
            dr[Constants.TableColumnName.ServiceObjectXML] = serviceobjectxml;
            dr[Constants.TableColumnName.SystemName] = serviceobject.Name;
            dr[Constants.TableColumnName.Version] = serviceobject.Version;
            dr[Constants.TableColumnName.Active] = serviceobject.Active;
            // The returned id becomes the InternalParentIdentifier of this object's metadata row.
            var parentid = parentTable.AddRow(dr);

            // Publish child metadata
            if(serviceobject.MetaData != null)
            {
                // Missing metadata is skipped rather than treated as an error, so an object can be
                // published with no child rows.
                this.Load(serviceobject.MetaData, parentid);
            }
        }

        /// <summary>
        /// Loads the specified metadata
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <param name="parent">The parent.</param>
        /// <exception cref="System.ObjectDisposedException"></exception>
        /// <exception cref="System.ArgumentNullException">Attribute 'metadata' is null.</exception>
        public void Load(MetaData metadata, Guid parent)
        {
            if(this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
            if(metadata == null)
            {
                throw new ArgumentNullException(nameof(metadata));
            }

            // Publish child MetaData
            var childKeyName = Constants.Table.MetaData; // This is the key name for the MetaData table.
            // Metadata rows link to their service object only through the parent Guid; nothing
            // here checks that the Guid exists.
            var childTable = this[childKeyName] ?? this.CreateTable(childKeyName, Constants.FullTableType.PublishMetaData, true
                , new DataColumn(Constants.TableColumnName.DisplayName, typeof(string))
                , new DataColumn(Constants.TableColumnName.Description, typeof(string)));

            var dr = childTable.NewRow();
            dr[Constants.TableColumnName.DisplayName] = metadata.DisplayName;
            dr[Constants.TableColumnName.Description] = metadata.Description;
            // This id is the parent of every service property row written below.
            var metadataid = childTable.AddRow(dr, parent);

            // Publish child ServiceProperties
            if(metadata.ServiceProperties != null)
            {
                this.Load(metadata.ServiceProperties, metadataid);
            }
        }

        /// <summary>
        /// Loads the specified metadataserviceproperties.
        /// </summary>
        /// <param name="metadataserviceproperties">The metadataserviceproperties.</param>
        /// <param name="parent">The parent.</param>
        /// <exception cref="System.ObjectDisposedException"></exception>
        /// <exception cref="ArgumentNullException">Attribute 'metadataserviceproperties' is null.</exception>
        public void Load(SourceCode.SmartObjects.Services.ServiceSDK.Objects.Service metadataserviceproperties, Guid parent)
        {
            if(this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
            if(metadataserviceproperties == null)
            {
                throw new ArgumentNullException(nameof(metadataserviceproperties));
            }

            var childKeyName = Constants.Table.MetaDataServiceProperties; // This is the key name for the MetaDataServiceProperties table.
            var childTable = this[childKeyName] ?? this.CreateTable(childKeyName, Constants.FullTableType.PublishMetaDataServiceProperty, true
                , new DataColumn(Constants.TableColumnName.Key, typeof(string))
                , new DataColumn(Constants.TableColumnName.Value, typeof(string))
                , new DataColumn(Constants.TableColumnName.Type, typeof(string)));

            // The Service is enumerated as DictionaryEntry pairs, giving one row per key.
            foreach(System.Collections.DictionaryEntry entry in metadataserviceproperties)
            {
                var dr = childTable.NewRow();
                dr[Constants.TableColumnName.Key] = entry.Key;
                // A null value leaves Type and Value as DBNull, so only the key is published.
                if(entry.Value != null)
                {
                    var valuetype = entry.Value.GetType();
                    dr[Constants.TableColumnName.Type] = valuetype.FullName;
                    // Byte arrays go out as Base64 text because Value is a string column; other
                    // values use ToString, so their form depends on the runtime type, for example
                    // an int 5 is stored as "5" with Type "System.Int32".
                    dr[Constants.TableColumnName.Value] = (valuetype == typeof(byte[])) ? Convert.ToBase64String((byte[])entry.Value) : entry.Value.ToString();
                }
                // Every property shares the same parent, the metadata row's id.
                childTable.AddRow(dr, parent);
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if(!this.disposed)
            {
                if(disposing)
                {
                    // The DataSet is only disposed on explicit disposal; it is nulled in both
                    // cases and the flag makes any further Dispose call do nothing.
                    this._dataset?.Dispose();
                }

                this._dataset = null;

                this.disposed = true;
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }
        #endregion
    }
}
