/*
 * Reads tree-view source definitions from JSON with a hand-written reader. TreeSourceCollection
 * walks a top-level array into TreeSource items, while TreeDataSourceTemplate and
 * TreeDataSourceTemplateData each walk one object key by key. Keys match without regard to case,
 * unknown keys are consumed and ignored, and validationMessages is handed to the base class. A
 * template's data key may hold either a nested TreeDataSourceTemplateData object or a plain
 * string. The DataContract attributes name the keys used when these classes are serialized; the
 * readers do not consult them.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack
{
    using System;
    using System.Collections.Generic;

    namespace Analysis
    {

        public class TreeSourceCollection
        {
            #region Member Variables

            /// <summary>
            /// Public and filled only by appending, so calling FromJson twice adds the second
            /// array's items after the first.
            /// </summary>
            public List<TreeSource> TreeSources;

            #endregion

            #region Constructors

            public TreeSourceCollection()
            {
                TreeSources = new List<TreeSource>();
            }

            #endregion

            #region Methods

            /// <summary>
            /// Both null and empty input throw ArgumentNullException, so an empty string is never
            /// treated as an empty list.
            /// </summary>
            public void FromJson(string json)
            {
                if (String.IsNullOrEmpty(json))
                    throw new ArgumentNullException("json");

                // The reader is disposed when parsing ends, including when ReadJson throws.
                using (Json.JsonReader reader = new Json.JsonReader(json))
                {
                    ReadJson(reader);
                }
            }

            internal void ReadJson(Json.JsonReader reader)
            {
                if (reader == null)
                    throw new ArgumentNullException("reader");
                // When the first Read returns false the method returns and the list stays as it
                // was.
                if (!reader.Read())
                    return;
                reader.ReadStartArray();
                // Each TreeSource.ReadJson call must consume one whole array element, or the
                // reader never reaches EndArray and the loop does not advance.
                while (reader.JsonType != Json.JsonReaderTypes.EndArray)
                {
                    TreeSource ts = new TreeSource();
                    ts.ReadJson(reader);
                    TreeSources.Add(ts);
                }
                reader.ReadEndArray();
            }

            #endregion
        }

        [System.Runtime.Serialization.DataContract]
        public class TreeDataSourceTemplate : ValidationBase
        {
            #region Constructors

            public TreeDataSourceTemplate()
            {
                // Kept when the JSON has no type key.
                this.Type = "context";
            }

            #endregion

            #region Methods

            internal override void ReadJson(Json.JsonReader reader)
            {
                if (reader == null)
                    throw new ArgumentNullException("reader");

                reader.ReadStartObject();
                while (reader.JsonType != Json.JsonReaderTypes.EndObject)
                {
                    string name = reader.ReadName();
                    // Upper-casing with the invariant culture matches keys regardless of case, so
                    // type, Type and TYPE all set Type.
                    switch (name.ToUpperInvariant())
                    {
                        case "TYPE":
                            this.Type = reader.ReadString();
                            break;
                        case "TEXT":
                            this.Text = reader.ReadString();
                            break;
                        case "STATUS":
                            this.Status = reader.ReadString();
                            break;
                        case "DATA":
                            // Data takes one of three shapes: an object becomes a
                            // TreeDataSourceTemplateData and a string stays a string. Any other
                            // token is consumed with ReadString while Data keeps its previous
                            // value.
                            if (reader.JsonType == Json.JsonReaderTypes.StartObject)
                            {
                                TreeDataSourceTemplateData data = new TreeDataSourceTemplateData();
                                data.ReadJson(reader);
                                this.Data = data;
                            }
                            else if (reader.JsonType == Json.JsonReaderTypes.String)
                                this.Data = reader.ReadString();
                            else
                                reader.ReadString();
                            break;
                        case "VALIDATIONMESSAGES":
                            // At this key the reader is passed to the base class's ReadJson, which
                            // reads the value.
                            base.ReadJson(reader);
                            break;
                        default:
                            // Unknown keys have their value consumed so the loop moves on to the
                            // next key.
                            reader.ReadString();
                            break;
                    }
                }
                reader.ReadEndObject();
            }

            #endregion

            #region Properties

            [System.Runtime.Serialization.DataMember(Name = "type")]
            public string Type { get; set; }

            [System.Runtime.Serialization.DataMember(Name = "text")]
            public string Text { get; set; }

            [System.Runtime.Serialization.DataMember(Name = "status")]
            public string Status { get; set; }

            /// <summary>
            /// Typed as object because it holds either a string or a TreeDataSourceTemplateData,
            /// depending on the JSON read.
            /// </summary>
            [System.Runtime.Serialization.DataMember(Name = "data")]
            public object Data { get; set; }

            #endregion
        }

        [System.Runtime.Serialization.DataContract]
        public class TreeDataSourceTemplateData : ValidationBase
        {
            #region Constructors

            public TreeDataSourceTemplateData()
            {
                // Every instance starts with a fresh Guid, which stays when the JSON has no nodeId
                // or an empty one; two objects read without nodeId therefore get different ids.
                this.NodeId = Guid.NewGuid();
                this.SourceType = "ObjectProperty";
            }

            #endregion

            #region Methods

            internal override void ReadJson(Json.JsonReader reader)
            {
                if (reader == null)
                    throw new ArgumentNullException("reader");

                reader.ReadStartObject();
                while (reader.JsonType != Json.JsonReaderTypes.EndObject)
                {
                    string name = reader.ReadName();
                    switch (name.ToUpperInvariant())
                    {
                        case "SOURCETYPE":
                            this.SourceType = reader.ReadString();
                            break;
                        case "SOURCEID":
                            this.SourceID = reader.ReadString();
                            break;
                        case "DATATYPE":
                            this.DataType = reader.ReadString();
                            break;
                        case "ICON":
                            this.Icon = reader.ReadString();
                            break;
                        case "ID":
                            this.ID = reader.ReadString();
                            break;
                        case "NODEID":
                            string nodeId = reader.ReadString();
                            // A non-empty value must be in a format the Guid constructor accepts;
                            // any other text throws FormatException and stops the read.
                            if (!String.IsNullOrEmpty(nodeId))
                                this.NodeId = new Guid(nodeId);
                            break;
                        case "TEXT":
                            this.Text = reader.ReadString();
                            break;
                        case "VALIDATIONMESSAGES":
                            base.ReadJson(reader);
                            break;
                        default:
                            reader.ReadString();
                            break;
                    }
                }
                reader.ReadEndObject();
            }

            #endregion

            #region Properties

            /// <summary>
            /// These serialization names differ in case from the keys the reader compares
            /// (SourceType here, icon below). Reading ignores case, so both spellings load.
            /// </summary>
            [System.Runtime.Serialization.DataMember(Name = "SourceType")]
            public string SourceType { get; set; }

            [System.Runtime.Serialization.DataMember(Name = "SourceID")]
            public string SourceID { get; set; }

            [System.Runtime.Serialization.DataMember(Name = "DataType")]
            public string DataType { get; set; }

            [System.Runtime.Serialization.DataMember(Name = "icon")]
            public string Icon { get; set; }

            [System.Runtime.Serialization.DataMember(Name = "id")]
            public string ID { get; set; }

            [System.Runtime.Serialization.DataMember(Name = "nodeId")]
            public Guid NodeId { get; set; }

            [System.Runtime.Serialization.DataMember(Name = "text")]
            public string Text { get; set; }

            #endregion
        }
    }
}
