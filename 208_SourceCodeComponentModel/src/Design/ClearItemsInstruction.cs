/*
 * Records the clearing of a model item list. At construction it snapshots the whole list with
 * BinaryFormatter into a memory stream; Apply then empties the list, and Revert rebuilds it from
 * the snapshot. The snapshot is carried both through ISerializable (GetObjectData and the private
 * constructor) and through the length-prefixed Save and Load that the changeset manager calls for
 * each instruction.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using SourceCode.ComponentModel.Collections;
using SourceCode.IO;

namespace SourceCode.ComponentModel.Design
{
    /// <summary>
    /// Represents all the changes to an item on the model to be applied at once.
    /// </summary>
    [Serializable]
    public sealed class ClearItemsInstruction : ModelChange
    {
        /// <summary>
        /// Holds the formatter bytes of the list as it was when the instruction was built. It stays
        /// null after the parameterless constructor until Load fills it.
        /// </summary>
        MemoryStream _previousItemStream;

        /// <summary>
        /// Initializes a new instance of the ClearItemsInstruction class.
        /// </summary>
        internal ClearItemsInstruction()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ClearItemsInstruction class.
        /// </summary>
        /// <param name="changeset">The changeset.</param>
        /// <param name="changedList">The changed list.</param> 
        internal ClearItemsInstruction(IModelChangeset changeset, IModelItemSet changedList)
            : base(changeset, changedList.Id, changedList.UniqueName)
        {
            // The snapshot is taken here, so it reflects the list's contents at construction time.
            Serialize(changedList);
        }

        ClearItemsInstruction(SerializationInfo info, StreamingContext context) :
            base (info,context)
        {
            _previousItemStream = (MemoryStream)info.GetValue("PreviousItemStream", typeof(MemoryStream));
        }

        void Serialize(INamedItem item)
        {
            // A null item leaves the snapshot null, and Deserialize then returns null.
            if (item != null)
            {
                _previousItemStream = new MemoryStream();
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(_previousItemStream, item);
            }
        }

        INamedItem Deserialize()
        {
            if (_previousItemStream != null)
            {
                // seek the stream to the beginning or the object will not be deserialized.
                _previousItemStream.Seek(0, SeekOrigin.Begin);
                BinaryFormatter bf = new BinaryFormatter();
                return (INamedItem)bf.Deserialize(_previousItemStream);
            }
            return null;
        }

        #region ModelChange overrides
        /// <summary>
        /// Gets the type of the change associated with this instruction.
        /// </summary>
        /// <value></value>
        public override ChangeType Type
        {
            get { return ChangeType.Clear; }
        }

        /// <summary>
        /// <see cref="ModelChange.OnApply(IModel)"/>
        /// </summary>
        /// <remarks>
        /// Applying a clear instruction means emptying the list.
        /// </remarks>
        public override InstructionResult OnApply(IModel model)
        {
            // The target item must be a list, because it is cast to IList. A missing item yields
            // an Error result naming the unique name, the id and the model.
            IList prop = (IList)model.GetModelItem<ModelItemBase>(TargetItemId);

            if (prop == null)
                return new InstructionResult(ResultStatus.Error, string.Format(Resources.ErrorMissingModelItem, TargetItemUniqueName, TargetItemId, model.Name));

            // An already empty list returns None rather than Success, so applying the instruction
            // twice reports a change only once.
            if (prop.Count > 0)
            {
                prop.Clear();
                return new InstructionResult(ResultStatus.Success);
            }
            return new InstructionResult(ResultStatus.None);
        }

        /// <summary>
        /// <see cref="ModelChange.OnRevert(IModel)"/>
        /// </summary>
        /// <remarks>
        /// Reverting a clear items instruction means re-adding the items to the list
        /// </remarks>
        public override InstructionResult OnRevert(IModel model)
        {
            IModelItemSet items = model.GetModelItem<IModelItemSet>(TargetItemId);

            if (items == null)
                return new InstructionResult(ResultStatus.Error, string.Format(Resources.ErrorMissingModelItem, TargetItemUniqueName, TargetItemId, model.Name));

            // Restores items only into an empty list. If the list already has items, it returns
            // None and changes nothing.
            if (items.Count == 0)
            {
                IList list = (IList)Deserialize();

                if (list != null)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        // Each restored item has its ParentItem cleared and is then inserted at
                        // its original index.
                        ModelItemBase modelItem = (ModelItemBase)list[i];
                        if (modelItem != null)
                            modelItem.ParentItem = null;
                        items.Insert(i, modelItem);
                    }
                }
                // Reports Success even when the snapshot was null and nothing was inserted.
                return new InstructionResult(ResultStatus.Success);
            }
            return new InstructionResult(ResultStatus.None);
        }

        /// <summary>
        /// Gets the object data.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Stored typed as MemoryStream, matching the cast in the serialization constructor.
            info.AddValue("PreviousItemStream", _previousItemStream, typeof(MemoryStream));
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current System.Object.
        /// </returns>
        public override int GetHashCode()
        {
            // The snapshot bytes do not take part in the hash. Equal instructions still hash
            // alike, because Equals also requires the base parts to be equal.
            return base.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            ClearItemsInstruction otherCI = obj as ClearItemsInstruction;

            // Two clear instructions are equal only when their base parts match and their snapshot
            // bytes compare equal.
            return (otherCI != null) ? base.Equals(obj) && 
                System.IO.ExtensionMethods.CompareBytes(_previousItemStream, otherCI._previousItemStream) : false;
        }
        #endregion

        /// <summary>
        /// Saves the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public override void Save(Stream stream)
        {
            // Writes the base fields first, then the snapshot as an int length followed by its
            // bytes. Load reads them back in the same order.
            base.Save(stream);

            using (BinaryWriter writer = new BinaryWriter(new ProtectedStream(stream)))
            {
                // ToArray copies the whole buffer regardless of the stream's position.
                byte[] bytes = _previousItemStream.ToArray();
                writer.Write(bytes.Length);
                writer.Write(bytes);
            }
        }

        /// <summary>
        /// Loads the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public override void Load(Stream stream)
        {
            base.Load(stream);

            using (BinaryReader reader = new BinaryReader(new ProtectedStream(stream)))
            {
                int count = reader.ReadInt32();
                byte[] bytes = reader.ReadBytes(count);

                // The rebuilt stream starts at position 0, and Deserialize seeks there again
                // before reading anyway.
                _previousItemStream = new MemoryStream(bytes);
            }
        }
    }
}
