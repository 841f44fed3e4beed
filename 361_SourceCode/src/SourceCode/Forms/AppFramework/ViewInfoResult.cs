/*
 * Serializes view info results to JSON. Each result is written as a single bare value, and the
 * collection wraps those values in an array. ToJson returns that array as a string.
 */
using SourceCode.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace SourceCode.Forms.AppFramework
{
    #region ViewInfoResult

    internal class ViewInfoResult
    {
        #region Properties

        internal string Result { get; set; }

        #endregion

        #region WriteJson

        internal void WriteJson(JsonWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            // No property name is written, so the value is valid JSON only as an array element or
            // as the whole document.
            writer.WriteValue(this.Result);
        }

        #endregion
    }

    #endregion

    #region ViewInfoResultCollection

    internal class ViewInfoResultCollection : List<ViewInfoResult>
    {
        #region WriteJson

        /// <summary>
        /// Two results holding "a" and "b" produce an array of two string values, in list order.
        /// </summary>
        internal void WriteJson(JsonWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            writer.WriteStartArray();
            foreach (var item in this)
                item.WriteJson(writer);
            writer.WriteEndArray();
        }

        internal string ToJson()
        {
            var builder = new StringBuilder();
            using (var writer = new JsonWriter(builder, null))
            {
                this.WriteJson(writer);
            }
            // The builder is read only after the using block has disposed the writer.
            return builder.ToString();
        }

        #endregion
    }

    #endregion
}
