/*
 * Records that an item in a model item set moved from one index to another, identifying the set by
 * its id and unique name. Applying looks the set up by id in the target model and moves old to
 * new, and reverting moves new back to old. A missing id yields an Error result naming the item
 * and the model. The indexes are persisted after the base fields, both as ISerializable entries
 * and through the Save/Load stream format.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using SourceCode.Collections.Generic;
using SourceCode.ComponentModel.Collections;
using SourceCode.IO;

namespace SourceCode.ComponentModel.Design
{

    [Serializable]
    public sealed class MoveItemInstruction : ModelChange
    {
        int _oldIndex;
        int _newIndex;

        internal MoveItemInstruction()
        { }

        /// <summary>
        /// Takes the target id and unique name from the changed set itself, so the instruction
        /// targets the set rather than the moved item.
        /// </summary>
        internal MoveItemInstruction(IModelChangeset changeset, IModelItemSet changedList, int oldIndex, int newIndex)
            : base(changeset, changedList.Id, changedList.UniqueName)
        {
            _oldIndex = oldIndex;
            _newIndex = newIndex;
        }

        MoveItemInstruction(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _oldIndex = info.GetInt32("OldIndex");
            _newIndex = info.GetInt32("NewIndex");
        }

        public int OldIndex { get { return _oldIndex; } }
        public int NewIndex { get { return _newIndex; } }

        #region ModelChange Overrides

        public override ChangeType Type
        {
            get { return ChangeType.Move; }
        }

        public override InstructionResult OnApply(IModel model)
        {
            // Lookup is by id only; the unique name appears only in the error message. The found
            // item is cast to IModelItemSet, so an id that resolves to a non-set item throws, and
            // ModelChange.Apply turns that into an Error result.
            ModelItemBase target = model.GetModelItem<ModelItemBase>(TargetItemId);
            if (target != null)
            {
                ((IModelItemSet)target).Move(_oldIndex, _newIndex);
                return new InstructionResult(ResultStatus.Success);
            }
            else
                return new InstructionResult(ResultStatus.Error, string.Format(Resources.ErrorMissingModelItem, TargetItemUniqueName, TargetItemId, model.Name));
        }

        public override InstructionResult OnRevert(IModel model)
        {
            ModelItemBase target = model.GetModelItem<ModelItemBase>(TargetItemId);
            if (target != null)
            {
                ((IModelItemSet)target).Move(_newIndex, _oldIndex);
                return new InstructionResult(ResultStatus.Success);
            }
            else
                return new InstructionResult(ResultStatus.Error, string.Format(Resources.ErrorMissingModelItem, TargetItemUniqueName, TargetItemId, model.Name));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("OldIndex", _oldIndex);
            info.AddValue("NewIndex", _newIndex);
        }

        public override int GetHashCode()
        {
            return AdvancedMath.CalculateHashCode(
                base.GetHashCode(),
                _oldIndex,
                _newIndex
                );
        }

        /// <summary>
        /// Equal only to another move with the same base identity (unique name, id and change type)
        /// and the same two indexes.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as MoveItemInstruction;

            return item != null && base.Equals(obj) &&
                _oldIndex == item._oldIndex &&
                _newIndex == item._newIndex;
        }

        #region Persistance
        /// <summary>
        /// Each part wraps the stream in its own ProtectedStream writer. Load must read in exactly
        /// this order: base name and id, then old index, then new index.
        /// </summary>
        public override void Save(Stream stream)
        {
            base.Save(stream);
            using (var writer = new BinaryWriter(new ProtectedStream(stream)))
            {
                writer.Write(_oldIndex);
                writer.Write(_newIndex);
            }
        }

        public override void Load(Stream stream)
        {
            base.Load(stream);
            using (var reader = new BinaryReader(new ProtectedStream(stream)))
            {
                _oldIndex = reader.ReadInt32();
                _newIndex = reader.ReadInt32();
            }
        }
        #endregion

        #endregion
    }

}
