using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Data;

namespace SourceCode.BeltaTia.ProcessBase.Types
{
    /// <summary>
    /// An array of JObject and arrays of fields.
    /// </summary>
    public sealed class InstructionArray : DbArrayValue
    {
        /// <summary>
        /// Bit flags choosing which columns are filled per row; None leaves every column null.
        /// </summary>
        [Flags]
        public enum Fields
        {
            None = 0X0,
            ObjectID = 0X1,
            Json = 0x2,
            QP = 0x4,
            All = ObjectID | Json | QP
        }

        /// <summary>
        /// Must match the table type name expected by the database.
        /// </summary>
        protected override string SubType => "[Designer].[InstructionArray]";
        private readonly IEnumerable<JObject> _values;
        private readonly IEnumerable<Guid> _guidValues;
        private readonly Fields _fields;
        private readonly JsonSerializerSettings _serializerSettings;


        /// <summary>
        /// A collection of instructions found in the json of a process.
        /// </summary>
        /// <param name="values">jobjects that represent the instructions</param>
        /// <param name="serializerSettings">serializer settings to use, original versioning must be used</param>
        /// <param name="fields">the list of fields to include in the table</param>
        public InstructionArray(IEnumerable<JObject> values, JsonSerializerSettings serializerSettings, Fields fields)
        {
            if (values == null)
                throw new ArgumentNullException(nameof(values));
            if (serializerSettings == null)
                throw new ArgumentNullException(nameof(serializerSettings));
            _values = values;
            _fields = fields;
            _serializerSettings = serializerSettings;
        }

        /// <summary>
        /// A collection of instructions to retrieve
        /// </summary>
        /// <param name="values">the ids of instructions</param>
        public InstructionArray(IEnumerable<Guid> values)
        {
            if (values == null)
                throw new ArgumentNullException(nameof(values));
            _guidValues = values;
            _fields = Fields.ObjectID;
        }

        /// <summary>
        /// Column order ObjectID, QP, JSON must match the positions written in GetEnumerator.
        /// </summary>
        protected override DataTable GetRepresentativeTable()
        {
            var converter = new DataTable(SubType);
            converter.Columns.Add("ObjectID", typeof(Guid));
            converter.Columns.Add("QP", typeof(string));
            converter.Columns.Add("JSON", typeof(string));

            return converter;
        }

        /// <summary>
        /// The same array is reused for every row, so a consumer must copy the values before moving
        /// on. Columns whose flag is off keep whatever the previous row wrote, which stays null
        /// only while the flags do not change between rows.
        /// </summary>
        public override IEnumerator<object[]> GetEnumerator()
        {
            var ret = new object[3];
   
            // _values is set only by the JObject constructor; otherwise only the ID column is
            // filled from _guidValues.
            if (_values != null)
            {
                foreach (var value in _values)
                {
                    if(_fields.HasFlag(Fields.ObjectID))
                        ret[0] = value.GetId();
                    if(_fields.HasFlag(Fields.QP))
                        ret[1] = value.GetQP();
                    if(_fields.HasFlag(Fields.Json))
                        ret[2] = JsonConvert.SerializeObject(value, _serializerSettings);
                    yield return ret;
                }
            }
            else
            {
                foreach (var value in _guidValues)
                {
                    ret[0] = value;
                    yield return ret;
                }
            }
        }
    }
}
