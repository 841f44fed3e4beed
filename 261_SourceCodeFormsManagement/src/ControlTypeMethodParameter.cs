/*
 * Describes one parameter of a control-type method: name, display name, description, whether it is
 * required, and its data type. Load and Save move these fields through the archive in one fixed
 * order. The static Read builds parameters from database rows and attaches each to its method
 * through the map returned by ControlTypeMethod.Read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using SourceCode.Serialization;

namespace SourceCode.Forms.Management
{
    [DebuggerDisplay("{Name}, DisplayName={DisplayName}, DataType={DataType}")]
    public sealed class ControlTypeMethodParameter
    {
        #region Constructors

        public ControlTypeMethodParameter()
        {
            this.Guid = Guid.NewGuid();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Saved and loaded with the parameter, but the parameter collection keys on Name, not on
        /// this Guid.
        /// </summary>
        internal Guid Guid { get; set; }

        public String Name { get; set; }

        public String DisplayName { get; set; }

        public String Description { get; set; }

        public Boolean IsRequired { get; set; }

        public ParameterDataType DataType { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Fields are read in the order Save writes them: Guid, Name, DisplayName, Description,
        /// IsRequired, DataType.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            this.Guid = ax.GetGuid();
            this.Name = ax.GetString();
            this.DisplayName = ax.GetString();
            this.Description = ax.GetString();
            this.IsRequired = ax.GetBool();
            this.DataType = (ParameterDataType)ax.GetInt32();
        }

        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            ax.AddGuid(this.Guid);
            ax.AddString(this.Name);
            ax.AddString(this.DisplayName);
            ax.AddString(this.Description);
            ax.AddBool(this.IsRequired);
            ax.AddInt32((Int32)this.DataType);
        }

        /// <summary>
        /// Returns nothing. Every row is added to its method's Parameters, so the methods must
        /// already be in parents.
        /// </summary>
        internal static void Read(Dictionary<Guid, ControlTypeMethod> parents, IDataReader reader)
        {
            ThrowHelper.CheckNull("parents", parents);
            ThrowHelper.CheckNull("reader", reader);

            var idIndex = reader.GetOrdinal("ID");
            var parentIndex = reader.GetOrdinal("MethodID");
            var nameIndex = reader.GetOrdinal("Name");
            var displayNameIndex = reader.GetOrdinal("DisplayName");
            var descriptionIndex = reader.GetOrdinal("Description");
            var isRequiredIndex = reader.GetOrdinal("IsRequired");
            var dataTypeIndex = reader.GetOrdinal("DataTypeID");
            // Declared outside the loop, so a row with a null MethodID reuses the previous row's
            // method. A first row with a null MethodID uses Guid.Empty.
            var parentGuid = Guid.Empty;

            while (reader.Read())
            {
                var item = new ControlTypeMethodParameter();

                if (!reader.IsDBNull(idIndex))
                {
                    item.Guid = reader.GetGuid(idIndex);
                }

                if (!reader.IsDBNull(parentIndex))
                {
                    parentGuid = reader.GetGuid(parentIndex);
                }

                if (!reader.IsDBNull(nameIndex))
                {
                    item.Name = reader.GetString(nameIndex);
                }

                if (!reader.IsDBNull(displayNameIndex))
                {
                    item.DisplayName = reader.GetString(displayNameIndex);
                }

                if (!reader.IsDBNull(descriptionIndex))
                {
                    item.Description = reader.GetString(descriptionIndex);
                }

                if (!reader.IsDBNull(isRequiredIndex))
                {
                    // IDataReader.GetBoolean expects a column that holds a boolean.
                    item.IsRequired = reader.GetBoolean(isRequiredIndex);
                }

                if (!reader.IsDBNull(dataTypeIndex))
                {
                    item.DataType = (ParameterDataType)reader.GetInt32(dataTypeIndex);
                }

                // The dictionary indexer throws KeyNotFoundException when the MethodID is missing
                // from parents. Parameters.Add throws ArgumentException when the method already
                // has a parameter with that name.
                parents[parentGuid].Parameters.Add(item);
            }
        }

        #endregion Methods
    }
}
