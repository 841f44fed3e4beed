/*
 * Parses a JSON array of view info requests into a list, logs how many were read, and returns the
 * list. Each element is read by ViewInfoRequest.ReadJson.
 */
using SourceCode.Forms.Utilities;
using SourceCode.Json;
using System;
using System.Collections.Generic;

namespace SourceCode.Forms.AppFramework
{
    #region ViewInfoRequestCollection

    internal class ViewInfoRequestCollection : List<ViewInfoRequest>
    {
        #region FromJson

        internal static ViewInfoRequestCollection FromJson(string json)
        {
            // An empty string throws ArgumentNullException too, not only null.
            if (string.IsNullOrEmpty(json))
                throw new ArgumentNullException(nameof(json));

            using (var reader = new JsonReader(json, null))
            {
                var items = new ViewInfoRequestCollection();
                items.ReadJson(reader);
                Logging.Instance.WriteToLog(
                    LoggingCategoryType.Execution,
                    typeof(ViewInfoRequestCollection).Name,
                    nameof(FromJson),
                    $"Returning {items.Count} Items",
                    LogType.Info);

                return items;
            }
        }

        #endregion

        #region ReadJson

        private void ReadJson(JsonReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            // When the reader has no first token, the collection stays empty rather than failing.
            if (!reader.Read())
                return;

            reader.ReadStartArray();
            // Each ViewInfoRequest.ReadJson call must consume its whole element; if it stops short
            // of the closing token, this loop never reaches EndArray.
            while (reader.JsonType != JsonReaderTypes.EndArray)
            {
                var item = new ViewInfoRequest();
                item.ReadJson(reader);
                this.Add(item);
            }
            reader.ReadEndArray();
        }

        #endregion
    }

    #endregion
}
