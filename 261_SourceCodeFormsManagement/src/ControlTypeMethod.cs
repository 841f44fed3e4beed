/*
 * Describes one method of a control type: name, display name, description, return type and its
 * parameters. Load and Save move it through the archive with the parameters following the method
 * fields. The static Read builds methods from database rows, attaches each to its parent control
 * type, and returns them keyed by Guid for ControlTypeMethodParameter.Read to use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using SourceCode.Serialization;

namespace SourceCode.Forms.Management
{
    [DebuggerDisplay("{Name}, DisplayName={DisplayName}, ReturnType={ReturnType}")]
    public sealed class ControlTypeMethod
    {
        #region Constructors

        /// <summary>
        /// Gets a fresh Guid and an empty parameter list. Parameters has a private setter, so the
        /// object keeps this one collection for its lifetime and Load refills it.
        /// </summary>
        public ControlTypeMethod()
        {
            this.Guid = Guid.NewGuid();
            this.Parameters = new ControlTypeMethodParameterCollection();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Primary key in ControlTypeMethodCollection and the key of the dictionary Read returns.
        /// </summary>
        internal Guid Guid { get; set; }

        public String Name { get; set; }

        public String DisplayName { get; set; }

        public String Description { get; set; }

        public MethodReturnType ReturnType { get; set; }

        public ControlTypeMethodParameterCollection Parameters { get; private set; }

        #endregion Properties

        #region Methods

        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            this.Guid = ax.GetGuid();
            this.Name = ax.GetString();
            this.DisplayName = ax.GetString();
            this.Description = ax.GetString();
            this.ReturnType = (MethodReturnType)ax.GetInt32();

            // Parameters come right after the method fields, matching Save. Parameters.Load clears
            // the collection first.
            this.Parameters.Load(ax);
        }

        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            ax.AddGuid(this.Guid);
            ax.AddString(this.Name);
            ax.AddString(this.DisplayName);
            ax.AddString(this.Description);
            ax.AddInt32((Int32)this.ReturnType);

            this.Parameters.Save(ax);
        }

        /// <summary>
        /// Column ordinals are looked up once, before the loop. A null column leaves the new
        /// method's default: its fresh Guid, a null string, or the default return type value.
        /// </summary>
        internal static Dictionary<Guid, ControlTypeMethod> Read(ControlTypeInfoCollection parents, IDataReader reader)
        {
            ThrowHelper.CheckNull("parents", parents);
            ThrowHelper.CheckNull("reader", reader);

            var idIndex = reader.GetOrdinal("ID");
            var parentIndex = reader.GetOrdinal("ControlTypeID");
            var nameIndex = reader.GetOrdinal("Name");
            var displayNameIndex = reader.GetOrdinal("DisplayName");
            var descriptionIndex = reader.GetOrdinal("Description");
            var returnTypeIndex = reader.GetOrdinal("ReturnTypeID");

            var items = new Dictionary<Guid, ControlTypeMethod>();
            // Declared outside the loop, so a row with a null ControlTypeID reuses the previous
            // row's parent. A first row with a null parent uses Guid.Empty.
            var parentGuid = Guid.Empty;

            while (reader.Read())
            {
                var item = new ControlTypeMethod();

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

                if (!reader.IsDBNull(returnTypeIndex))
                {
                    item.ReturnType = (MethodReturnType)reader.GetInt32(returnTypeIndex);
                }

                // The method joins its parent's Methods before the dictionary. Dictionary.Add
                // throws ArgumentException on a repeated ID.
                parents[parentGuid].Methods.Add(item);
                items.Add(item.Guid, item);
            }

            // The returned map is what ControlTypeMethodParameter.Read needs to attach parameters
            // to their methods.
            return items;
        }

        #endregion Methods
    }
}
