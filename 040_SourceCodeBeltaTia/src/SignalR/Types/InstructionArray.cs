/*
 * Turns JSON objects or bare GUIDs into three-column rows for a database array value whose subtype
 * name is SubType. For JSON objects, the Fields flags choose which of the ID, QP and serialized
 * JSON slots are filled. GUIDs fill only the ID slot.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Data;

namespace SourceCode.BeltaTia.SignalR.Types
{
    public sealed class InstructionArray : DbArrayValue
    {
        /// <summary>
        /// Flag values do not follow column order: ObjectID fills slot 0, QP slot 1 and Json slot
        /// 2. For example, ObjectID | Json (3) fills slots 0 and 2 and leaves QP null.
        /// </summary>
        [Flags]
        public enum Fields
        {
            None = 0,
            ObjectID = 0x0001,
            Json = 0x0002,
            QP = 0x0004,

            All = 0x0007
        }

        private readonly IEnumerable<JObject> _values;
        private readonly IEnumerable<Guid> _guidValues;
        private readonly Fields _fields;
        private readonly JsonSerializerSettings _serializerSettings;

        protected override string SubType => "[Designer].[InstructionArray]";

        public InstructionArray(IEnumerable<JObject> values, JsonSerializerSettings serializerSettings, Fields fields)
        {
            if(values == null)
                throw new ArgumentNullException(nameof(values));

            if(serializerSettings == null)
                throw new ArgumentNullException(nameof(serializerSettings));

            _values = values;
            _fields = fields;
            _serializerSettings = serializerSettings;
        }
        public InstructionArray(IEnumerable<Guid> values)
        {
            if(values == null)
                throw new ArgumentNullException(nameof(values));

            _guidValues = values;
            _fields = Fields.ObjectID;
        }

        protected override DataTable GetRepresentativeTable()
        {
            DataTable result = new DataTable(SubType);
            // The column order ObjectID, QP, JSON must match the row slots 0, 1 and 2 written by
            // GetEnumerator.
            result.Columns.Add("ObjectID", typeof(Guid));
            result.Columns.Add("QP", typeof(string));
            result.Columns.Add("JSON", typeof(string));
            return result;
        }

        public override IEnumerator<object[]> GetEnumerator()
        {
            // One array is reused for every row and overwritten on each step, so a row must be
            // read before advancing. Because _fields never changes, slots whose flag is clear stay
            // null throughout.
            object[] results = new object[3];

            if(_values != null)
            {
                foreach(JObject value in _values)
                {
                    if(_fields.HasFlag(Fields.ObjectID))
                    {
                        results[0] = value.GetId();
                    }

                    if(_fields.HasFlag(Fields.QP))
                    {
                        results[1] = value.GetQP();
                    }
                    
                    if(_fields.HasFlag(Fields.Json))
                    {
                        results[2] = JsonConvert.SerializeObject(value, _serializerSettings);
                    }

                    yield return results;
                }
            }
            else
            {
                // Only the GUID constructor leaves _values null, so only slot 0 is ever written
                // here.
                foreach(Guid id in _guidValues)
                {
                    results[0] = id;
                    yield return results;
                }
            }
        }
    }
}
