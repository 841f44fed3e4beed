/*
 * Records a file item's content change as two byte arrays: the content at the model's backup
 * location is kept as the old content, and the content at the item's own location as the new
 * content, both read at construction. Apply writes the new content into the file, or removes the
 * file when there was none; Revert does the same with the old content. Both arrays round-trip
 * through ISerializable and through Save and Load, where a length of -1 marks a null array.
 */
using System;
using System.IO;
using SourceCode.IO;

namespace SourceCode.ComponentModel.Design
{
    /// <summary>
    /// Class that keeps track of an instruction to set of content on a file.
    /// </summary>
    [Serializable]
    public sealed class FileContentInstruction : ModelChange
    {
        /// <summary>
        /// Either array stays null when the matching stream does not exist in the model's file
        /// store. A null array means "no file" to Apply and Revert.
        /// </summary>
        byte[] _newContent;
        byte[] _oldContent;


        /// <summary>
        /// Initializes a new instance of the FileContentInstruction class.
        /// </summary>
        internal FileContentInstruction()
        {
        }

        /// <summary>
        /// Initializes a new instance of the FileContentInstruction class.
        /// </summary>        
        internal FileContentInstruction(IModelChangeset changeset, IFileItem fileItem)
            : base(changeset, fileItem.Id, fileItem.UniqueName)
        {
            // The item is used as a FileItem to reach its item and backup URIs and the model's
            // file store.
            FileItem fi = fileItem as FileItem;
            Uri itemUri = fi.GetUri();
            Uri backupUri = fi.GetBackupUri();

            if (fi.Model.ContainsFileStream(backupUri))
            {
                using (Stream backupStream = fi.Model.ReadFileStream(backupUri))
                {
                    // Each array is sized from the stream's length, so the content must fit in an
                    // int-sized array.
                    _oldContent = new byte[backupStream.Length];
                    backupStream.Read(_oldContent, 0, (int)backupStream.Length);
                }
            }
            if (fi.Model.ContainsFileStream(itemUri))
            {
                using (Stream stream = fi.Model.ReadFileStream(itemUri))
                {
                    _newContent = new byte[stream.Length];
                    stream.Read(_newContent, 0, (int)stream.Length);
                }
            }
        }

        FileContentInstruction(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :
            base(info, context)
        {
            _oldContent = (byte[])info.GetValue("OldContent", typeof(byte[]));
            _newContent = (byte[])info.GetValue("NewContent", typeof(byte[]));
        }

        /// <summary>
        /// Gets the current value of the property.
        /// </summary>
        public byte[] NewContent //value.
        {
            get { return _newContent; }
        }

        /// <summary>
        /// Gets the previous value of the property.
        /// </summary>
        public byte[] OldContent //old value
        {
            get { return _oldContent; }
        }

        /// <summary>
        /// Gets the type of the change associated with this instruction.
        /// </summary>
        /// <value></value>
        public override ChangeType Type
        {
            get { return ChangeType.FileContent; }
        }

        /// <summary>
        /// Gets the object data.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("NewContent", _newContent);
            info.AddValue("OldContent", _oldContent);
        }
        
        #region ModelChange overrides

        /// <summary>
        /// <see cref="ModelChange.OnApply(IModel)"/>
        /// </summary>
        public override InstructionResult OnApply(IModel model)
        {
            FileItem file = model.GetModelItem<FileItem>(TargetItemId);

            if (file == null)
                return new InstructionResult(ResultStatus.Error, string.Format(Resources.ErrorMissingModelItem, TargetItemUniqueName, TargetItemId, model.Name));

            // No new content means the file did not exist at record time, so applying removes it.
            // The result is Success if Remove reports a removal and None otherwise.
            if (_newContent == null)
            {
                if (file.Remove()) // remove content is null.
                    return new InstructionResult(ResultStatus.Success);
                return new InstructionResult(ResultStatus.None);
            }
            
            // The new bytes are copied into the stream returned by OpenWrite and flushed before
            // both streams are disposed.
            using (MemoryStream temp = new MemoryStream(_newContent))
            using (Stream stream = file.OpenWrite())
            {
                temp.CopyTo(stream);
                stream.Flush();
            }
            return new InstructionResult(ResultStatus.Success);
        }

        /// <summary>
        /// <see cref="ModelChange.OnRevert(IModel)"/>
        /// </summary>
        public override InstructionResult OnRevert(IModel model)
        {
            FileItem file = model.GetModelItem<FileItem>(TargetItemId);

            if (file == null)
                return new InstructionResult(ResultStatus.Error, string.Format(Resources.ErrorMissingModelItem, TargetItemUniqueName, TargetItemId, model.Name));

            // Mirrors Apply: no old content means there was no backup, so reverting removes the
            // file.
            if (_oldContent == null)
            {
                if (file.Remove())
                    return new InstructionResult(ResultStatus.Success);
                return new InstructionResult(ResultStatus.None);
            }
                
            using (Stream stream = file.OpenWrite())
            {
                // Writes the whole old array and flushes before the stream is disposed.
                stream.Write(_oldContent, 0, _oldContent.Length);
                stream.Flush();
            }

            return new InstructionResult(ResultStatus.Success);
        }
        #endregion

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current System.Object.
        /// </returns>
        public override int GetHashCode()
        {
            // Only the lengths of the two arrays feed the hash, which keeps it cheap. Instructions
            // that Equals treats as equal have equal lengths, so they hash alike.
            return AdvancedMath.CalculateHashCode(base.GetHashCode()
                , (this._newContent == null ? 0 : this._newContent.Length)
                , (this._oldContent == null ? 0 : this._oldContent.Length));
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
            FileContentInstruction otherFC = obj as FileContentInstruction;

            // Besides the base parts, both the old and the new arrays must compare equal through
            // IsEqual.
            return (otherFC != null) ?  base.Equals(obj)
                && _oldContent.IsEqual(otherFC._oldContent) 
                && _newContent.IsEqual(otherFC._newContent) : false;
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
                // Writes -1 for a null array, so a missing file is told apart from an empty one.
                // Example: null old content and 3 bytes of new content write -1, then 3 followed
                // by the three bytes.
                writer.Write(_oldContent == null ? -1 : _oldContent.Length);
                if (_oldContent != null)
                    writer.Write(_oldContent);
                writer.Write(_newContent == null ? -1 : _newContent.Length);
                if (_newContent != null)
                    writer.Write(_newContent);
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
                int oldLength = reader.ReadInt32();
                // Any negative length is read back as null, matching the -1 written by Save.
                _oldContent = oldLength < 0 ? null : reader.ReadBytes(oldLength);
                int newLength = reader.ReadInt32();
                _newContent = newLength < 0 ? null : reader.ReadBytes(newLength);
            }
        }
    }
}
