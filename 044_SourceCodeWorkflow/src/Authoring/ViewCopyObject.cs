using System;
using System.Collections.Generic;
using System.IO;

using SourceCode.Framework;
using SourceCode.ProjectSystem;
using System.Runtime.Serialization;

namespace SourceCode.Workflow.Authoring
{
    /// <summary>
    /// An object that is added to the clipboard which contains all the objects copied in the view.
    /// </summary>
    [Serializable]
    public class ViewCopyObject : ISerializable
    {
        /// <summary>
        /// All three collections are stored by reference and may be null; the getters return them
        /// without copying.
        /// </summary>
        private List<Stream> _copiedObjects;
        private Dictionary<string, string> _oldNewGuidsLookup;
        private List<string> _lineAdditionalData;

        public ViewCopyObject(List<Stream> copiedObjects, Dictionary<string, string> oldNewGuidsLookup, List<string> lineAdditionalData)
        {
            _copiedObjects = copiedObjects;
            _oldNewGuidsLookup = oldNewGuidsLookup;
            _lineAdditionalData = lineAdditionalData;
        }

        /// <summary>
        /// Required for serialization.
        /// </summary>
        /// <param name="info">A <see cref="T:System.Runtime.Serialization.SerializationInfo"/> containing the information required to deserialize the <see cref="ViewCopyObject"/>.</param>
        /// <param name="context">A <see cref="T:System.Runtime.Serialization.StreamingContext"/> containing the source of the serialized stream associated with the new <see cref="ViewCopyObject"/>.</param>
        protected ViewCopyObject(SerializationInfo info, StreamingContext context)
        {
            // The key names must match those written in GetObjectData, or the fields end up null
            // after deserialization.
            _copiedObjects = info.GetValue("CopiedObjects", typeof(List<Stream>)) as List<Stream>;
            _oldNewGuidsLookup = info.GetValue("OldNewGuidsLookup", typeof(Dictionary<string, string>)) as Dictionary<string, string>;
            _lineAdditionalData = info.GetValue("LineAdditionalData", typeof(List<string>)) as List<string>;
        }

        /// <summary>
        /// Gets the objects copied to the clipboard.
        /// </summary>
        public List<Stream> CopiedObjects
        {
            get
            {
                return _copiedObjects;
            }
        }

        /// <summary>
        /// Gets the lookup used to link old IDs with new IDs.
        /// </summary>
        public Dictionary<string, string> OldNewGuidsLookup
        {
            get
            {
                return _oldNewGuidsLookup;
            }
        }

        public List<string> LineAdditionalData
        {
            get
            {
                return _lineAdditionalData;
            }
        }

        #region Implementation of ISerializable

        /// <summary>
        /// The clipboard uses binary serialization, so the copied streams must themselves be
        /// serializable.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("CopiedObjects", _copiedObjects);
            info.AddValue("OldNewGuidsLookup", _oldNewGuidsLookup);
            info.AddValue("LineAdditionalData", _lineAdditionalData);
        }

        #endregion
    }
}
