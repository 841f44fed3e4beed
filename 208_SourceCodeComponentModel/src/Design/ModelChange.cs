using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using SourceCode.ComponentModel;
using SourceCode.Serialization;
using SourceCode.Runtime.Serialization;
using SourceCode.IO;

namespace SourceCode.ComponentModel.Design
{
    /// <summary>
    /// Base for all recorded changes: keeps the target's id and unique name, turns apply and revert
    /// errors into results, and handles saving.
    /// </summary>
    public abstract class ModelChange :
        IModelChange
        , ISerializable
        , IDisposable
        , IVisitable
    {
        IModelChangeset _changeset;
        uint _targetItemId;
        string _targetUniqueName;

        /// <summary>
        /// Gets the change type
        /// </summary>
        public abstract ChangeType Type { get; }

        /// <summary>
        /// Append a new instruction for applying a change on the target model.
        /// </summary>
        public abstract InstructionResult OnApply(IModel model);

        /// <summary>
        /// Append a new instruction for reverting a change on the target model.
        /// </summary>
        public abstract InstructionResult OnRevert(IModel model);

        /// <summary>
        /// Initializes an instance of <see cref="ModelChange"/>
        /// </summary>
        internal ModelChange()
        { }

        /// <summary>
        /// Initializes an instance of <see cref="ModelChange"/>
        /// </summary>
        /// <param name="changeset">The changeset to apply the change on.</param>
        /// <param name="targetItemId">The unique ID of the item the change is applied to.</param>
        /// <param name="targetUniqueName">The unique name of the item the change is applied to.</param>
        protected internal ModelChange(IModelChangeset changeset, uint targetItemId, string targetUniqueName)
            : this()
        {
            _targetUniqueName = targetUniqueName;
            _changeset = changeset;
            _targetItemId = targetItemId;
        }

        /// <summary>
        /// Only the target name and id are restored; the owning changeset is not serialized and
        /// stays null.
        /// </summary>
        protected ModelChange(SerializationInfo info, StreamingContext context)
            : this()
        {
            _targetUniqueName = info.GetString("TargetUniqueName");
            _targetItemId = info.GetUInt32("TargetItemId");
        }

        protected IModelChangeset Changeset
        {
            get { return _changeset; }
        }

        #region IModelChange Members

        /// <summary>
        /// By default, changes are related when they target the same item id; subclasses narrow
        /// this further.
        /// </summary>
        public virtual bool IsRelatedChange(IModelChange item)
        {
            return TargetItemId == item.TargetItemId;
        }
        #endregion

        #region ISerializable Members

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("TargetUniqueName", _targetUniqueName);
            info.AddValue("TargetItemId", _targetItemId);
        }
        #endregion

        /// <summary>
        /// Serializes the item into a new stream.
        /// </summary>
        /// <param name="item">The item to serialize.</param>
        /// <returns>The stream holding the serialized item, or null when the item is null.</returns>
        protected Stream SerializeItem(object item)
        {
            if (item != null)
            {

                var stream = new MemoryStream();
                (new FastBinaryFormatter()).Serialize(stream, item);
                return stream;
            }
            else return null;
        }

        protected object DeserializeItem(Stream stream)
        {
            if (stream != null)
            {
                // Rewinds before reading, since SerializeItem returns the stream positioned at its
                // end.
                stream.Seek(0, SeekOrigin.Begin);
                return (new FastBinaryFormatter()).Deserialize(stream);
            }
            else return null;
        }

        void IVisitable.Accept(IVisitor visitor)
        {
            this.OnVisit(visitor);
        }

        protected virtual void OnVisit(IVisitor visitor)
        {
            // No base-visiting required
        }


        /// <summary>
        /// Gets the unique name of the item the change is applied to.
        /// </summary>
        public string TargetItemUniqueName { get { return _targetUniqueName; } }

        /// <summary>
        /// Gets the unique ID of the item the change is applied to.
        /// </summary>
        public uint TargetItemId { get { return _targetItemId; } }

        /// <summary>
        /// Appends a new instruction for applying a change on the target model.
        /// </summary>
        /// <param name="model">The target model the change should be applied on.</param>
        public InstructionResult Apply(IModel model)
        {
            // Exceptions from OnApply come back as an Error result, so Apply on the changeset
            // stops at the failure instead of throwing.
            try
            {
                return OnApply(model);
            }
            catch (Exception e)
            {
                return new InstructionResult(
                    ResultStatus.Error,
                    string.Format(Resources.ErrorChangeCouldNotBeApplied, new object[] { model.Name, TargetItemUniqueName, TargetItemId, e.Message }));
            }
        }

        /// <summary>
        /// Appends a new instruction for reverting a change on the target model.
        /// </summary>
        /// <param name="model">The target model the change should be reverted on.</param>
        public InstructionResult Revert(IModel model)
        {
            try
            {
                return OnRevert(model);
            }
            catch (Exception e)
            {
                return new InstructionResult(
                    ResultStatus.Error,
                    string.Format(Resources.ErrorChangeCouldNotBeApplied, new object[] { model.Name, TargetItemUniqueName, TargetItemId, e.Message }));
            }
        }

        #region Disposable Pattern
        protected virtual void Dispose(bool disposing)
        {
            // Only drops the back-reference to the changeset; target data stays readable after
            // Dispose.
            _changeset = null;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.NotImplementedException.#ctor(System.String)", Justification = "Ignore")]
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.String.op_Equality(System.String,System.String)", Justification = "Ignore")]
        [SuppressMessage("Microsoft.Globalization", "CA1305:Specify IFormatProvider", MessageId = "System.String.Format(System.String,System.Object,System.Object,System.Object,System.Object)", Justification = "Ignore")]
        public override bool Equals(object obj)
        {
            var change = obj as ModelChange;

            // Equality ignores the owning changeset; two changes with the same target name, id and
            // type compare equal at this level.
            return change != null &&
                this.TargetItemUniqueName == change.TargetItemUniqueName &&
                this.TargetItemId == change.TargetItemId &&
                this.Type == change.Type;

        }

        public override int GetHashCode()
        {
            // The id is cast to int, so ids above int.MaxValue wrap to negative values; this only
            // changes the hash input.
            return AdvancedMath.CalculateHashCode(
                StringComparer.Ordinal.GetHashCode(this.TargetItemUniqueName),
                (int)this.TargetItemId,
                (int)this.Type);
        }

        #region Persistance
        public virtual void Save(Stream stream)
        {
            // Derived classes call this first and then write their own fields, so this layout must
            // stay the prefix of every saved change.
            using (var writer = new BinaryWriter(new ProtectedStream(stream)))
            {
                writer.Write(_targetUniqueName);
                writer.Write(_targetItemId);
            }
        }

        public virtual void Load(Stream stream)
        {
            using (var reader = new BinaryReader(new ProtectedStream(stream)))
            {
                _targetUniqueName = reader.ReadString();
                _targetItemId = reader.ReadUInt32();
            }
        }
        #endregion
    }
}
