/*
 * Records replacing the element at one index of a model item list. The old and new elements are
 * turned into streams at construction; Apply writes the new element back into that index, and
 * Revert writes the old one. OldValue and NewValue rebuild an object from those streams on every
 * read. The index and both streams round-trip through ISerializable and through Save and Load.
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
    /// An instruction that replaces a given item from the model with another.
    /// </summary>
    [Serializable]
    public sealed class ReplaceItemInstruction : ModelChange
    {
        /// <summary>
        /// Save and the serialization constructor both treat these as MemoryStream instances, so
        /// they must be memory streams.
        /// </summary>
        Stream _newStream;
        Stream _oldStream;
        /// <summary>
        /// The position in the target list that Apply and Revert write to.
        /// </summary>
        int _index;

        /// <summary>
        /// Initializes a new instance of the ReplaceItemInstruction class.
        /// </summary>
        internal ReplaceItemInstruction()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ReplaceItemInstruction class.
        /// </summary>
        /// <param name="changeset">The changeset.</param>
        /// <param name="changedList">The changed list.</param>
        /// <param name="oldItem">The item being replaced.</param>
        /// <param name="newItem">The replacing item.</param>
        /// <param name="index">The index of the item being replaced.</param>
        internal ReplaceItemInstruction(IModelChangeset changeset, IModelItemSet changedList, INamedItem oldItem, INamedItem newItem, int index)
            : base(changeset, changedList.Id, changedList.UniqueName)
        {
            _index = index;
            // Both elements are kept only as streams produced by SerializeItem, not as references
            // to the live objects.
            _oldStream = this.SerializeItem(oldItem);
            _newStream = this.SerializeItem(newItem);
        }

        ReplaceItemInstruction(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
            _index = info.GetInt32("Index");
            _oldStream = (MemoryStream)info.GetValue("OldStream", typeof(MemoryStream));
            _newStream = (MemoryStream)info.GetValue("NewStream", typeof(MemoryStream));
        }

        /// <summary>
        /// Gets the index of the item being replaced.
        /// </summary>
        public int Index
        {
            get { return _index; }
        }

        /// <summary>
        /// Gets the previous value of the item.
        /// </summary>
        public object OldValue
        {
            get 
            {
                // Rebuilt from _oldStream on every access; nothing is cached.
                return DeserializeItem(_oldStream);
            }
        }

        /// <summary>
        /// Gets the current value of the item.
        /// </summary>
        public object NewValue
        {
            get 
            {
                // Rebuilt from _newStream on every access, in the same way as OldValue.
                return DeserializeItem(_newStream);
            }
        }

        /// <summary>
        /// Gets the type of the change associated with this instruction.
        /// </summary>
        /// <value></value>
        public override ChangeType Type
        {
            get { return ChangeType.Replace; }
        }

        /// <summary>
        /// <see cref="ModelChange.OnApply(IModel)"/>
        /// </summary>
        public override InstructionResult OnApply(IModel model)
        {
            // The target item must be usable as an IList, and the index must fall within the list;
            // otherwise the indexer throws.
            IList list = (IList)model.GetModelItem<INamedItem>(TargetItemId);

            if (list == null)
                return new InstructionResult(ResultStatus.Error, string.Format(Resources.ErrorMissingModelItem, TargetItemUniqueName, TargetItemId, model.Name));
            // Once the list is found the result is always Success. Unlike the clear instruction,
            // no None case is reported.
            list[_index] = NewValue;
            return new InstructionResult(ResultStatus.Success);
        }

        /// <summary>
        /// <see cref="ModelChange.OnRevert(IModel)"/>
        /// </summary>
        public override InstructionResult OnRevert(IModel model)
        {
            IList list = (IList)model.GetModelItem<INamedItem>(TargetItemId);

            if (list == null)
                return new InstructionResult(ResultStatus.Error, string.Format(Resources.ErrorMissingModelItem, TargetItemUniqueName, TargetItemId, model.Name));
            // Revert writes the old element back into the same index that Apply used.
            list[_index] = OldValue;
            return new InstructionResult(ResultStatus.Success);
        }

        /// <summary>
        /// Gets the object data.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Index", _index);
            info.AddValue("OldStream", _oldStream, typeof(MemoryStream));
            info.AddValue("NewStream", _newStream, typeof(MemoryStream));
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current System.Object.
        /// </returns>
        public override int GetHashCode()
        {
            // Only the base hash and the index are combined; the stream bytes are left out.
            return AdvancedMath.CalculateHashCode(base.GetHashCode(), _index);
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
            ReplaceItemInstruction otherRI = obj as ReplaceItemInstruction;

            // Equality also requires the same index and byte-equal old and new streams.
            return (otherRI != null) ? base.Equals(obj)
                && this._index == otherRI._index &&
                System.IO.ExtensionMethods.CompareBytes(_oldStream, otherRI._oldStream) &&
                System.IO.ExtensionMethods.CompareBytes(_newStream, otherRI._newStream) : false;
        }

        /// <summary>
        /// Saves the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public override void Save(Stream stream)
        {
            base.Save(stream);

            using (BinaryWriter writer = new BinaryWriter(new ProtectedStream(stream)))
            {
                // The layout is: the index, then the old bytes and the new bytes, each preceded by
                // an int length. There is no null marker here, so both streams must be present
                // when Save runs.
                writer.Write(_index);

                byte[] oldBytes = ((MemoryStream)_oldStream).ToArray();
                byte[] newBytes = ((MemoryStream)_newStream).ToArray();

                writer.Write(oldBytes.Length);
                writer.Write(oldBytes);

                writer.Write(newBytes.Length);
                writer.Write(newBytes);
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
                _index = reader.ReadInt32();

                int length = reader.ReadInt32();
                byte[] oldBytes = reader.ReadBytes(length);

                // Rebuilt as a MemoryStream, so the casts in Save and GetObjectData keep working
                // after a load.
                _oldStream = new MemoryStream(oldBytes);

                length = reader.ReadInt32();
                byte[] newBytes = reader.ReadBytes(length);

                _newStream = new MemoryStream(newBytes);
            }
        }
    }
}
