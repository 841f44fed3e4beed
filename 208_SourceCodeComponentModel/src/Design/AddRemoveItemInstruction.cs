using System;
using System.IO;
using System.Runtime.Serialization;
using SourceCode.IO;

namespace SourceCode.ComponentModel.Design
{
	[Serializable()]
	public sealed class AddRemoveItemInstruction : ModelChange
	{
		int _index = 0;
		bool _remove = false;
		Stream _previousItemStream = null;

		internal AddRemoveItemInstruction()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AddRemoveItemInstruction"/> class.
		/// </summary>
		/// <param name="changeset">The changeset.</param>
		/// <param name="changedList">The changed list.</param>
		/// <param name="item">The item.</param>
		/// <param name="index">The index.</param>
		/// <param name="remove">if set to <c>true</c> [remove].</param>
		internal AddRemoveItemInstruction(IModelChangeset changeset, SourceCode.ComponentModel.Collections.IModelItemSet changedList, INamedItem item, int index, bool remove)
			: base(changeset, changedList.Id, changedList.Name)
		{
			if (item == null) {
				throw new ArgumentNullException("item");
			}
			_remove = remove;
			_index = index;
			// The item is serialized when the change is recorded, so later edits to the live item
			// do not change what is applied or reverted.
			_previousItemStream = this.SerializeItem(item);
		}

		private AddRemoveItemInstruction(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			_index = info.GetInt32("Index");
			_remove = info.GetBoolean("Remove");
			// The stream is always stored and restored as a MemoryStream; Save relies on this when
			// it casts to read the bytes.
			_previousItemStream = (MemoryStream)info.GetValue("PreviousItemStream", typeof(MemoryStream));
		}

		#region [ Overrides ]

		/// <summary>
		/// Returns the type of change recorded
		/// </summary>
		public override ChangeType Type {
			get {
				if (_remove)
					return ChangeType.Remove;
				return ChangeType.Insert;
			}
		}

		/// <summary>
		/// Gets the index.
		/// </summary>
		/// <value>The index.</value>
		public int Index {
			get {
				return _index;
			}
		}

		/// <summary>
		/// Executes changes to the model that are stored within an instruction.
		/// </summary>
		/// <param name="model">Model to which the change will be applies.</param>
		public override InstructionResult OnApply(IModel model)
		{
			System.Collections.IList mi = (System.Collections.IList)model.GetModelItem<ModelItemBase>(this.TargetItemId);
			if (mi != null)
			{
				ModelItemBase newItem = this.GetItem();

				if (_remove)
				{
					// A remove is applied only when the item at the recorded index equals the
					// stored one; any other state returns None and the list is left unchanged.
					if (mi.Count > _index && mi[_index].Equals(newItem))
					{
						mi.RemoveAt(_index);
						return new InstructionResult(ResultStatus.Success);
					}
				}
				else
				{
					// When the index equals Count the item is appended, because Insert cannot
					// target a position past the last element.
					if (mi.Count == 0 || _index == mi.Count)
					{
						mi.Add(newItem);
						return new InstructionResult(ResultStatus.Success);
					}
					else if (_index < mi.Count && !mi[_index].Equals(newItem))
					{
						mi.Insert(_index, newItem);
						return new InstructionResult(ResultStatus.Success);
					}
				}

				return new InstructionResult(ResultStatus.None);
			}

			return new InstructionResult(ResultStatus.Error, String.Format(Resources.ErrorMissingModelItem, TargetItemUniqueName, TargetItemId, model.Name));
		}

		/// <summary>
		/// Executes changes to the model that are stored within an instruction.
		/// </summary>
		/// <param name="model">Model to which the change will be applies.</param>
		public override InstructionResult OnRevert(IModel model)
		{
			System.Collections.IList mi = (System.Collections.IList)model.GetModelItem<ModelItemBase>(this.TargetItemId);
			if (mi != null)
			{
				ModelItemBase originalItem = this.GetItem();

				if (_remove)
				{
					// Reverting a remove puts the item back at its old index when the list still
					// reaches that far, and appends it when the list has become shorter.
					if (mi.Count >= _index + 1)
					{
						if (!mi[_index].Equals(originalItem))
						{
							mi.Insert(_index, originalItem);
							return new InstructionResult(ResultStatus.Success);
						}
						return new InstructionResult(ResultStatus.None);
					}
					else
					{
						mi.Add(originalItem);
						return new InstructionResult(ResultStatus.Success);
					}
				}
				else
				{
					if (mi.Count > _index && mi[_index].Equals(originalItem))
					{
						mi.RemoveAt(_index);
						return new InstructionResult(ResultStatus.Success);
					}
					return new InstructionResult(ResultStatus.None);
				}
			}

			return new InstructionResult(ResultStatus.Error, String.Format(Resources.ErrorMissingModelItem, TargetItemUniqueName, TargetItemId, model.Name));
		}

		#endregion

		/// <summary>
		/// Gets the item.
		/// </summary>
		public ModelItemBase GetItem()
		{
			return this.DeserializeItem(_previousItemStream) as ModelItemBase;
		}

		/// <summary>
		/// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> to populate with data.</param>
		/// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"/>) for this serialization.</param>
		/// <exception cref="T:System.Security.SecurityException">The caller does not have the required permission. </exception>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Index", _index);
			info.AddValue("Remove", _remove);
			info.AddValue("PreviousItemStream", _previousItemStream, typeof(MemoryStream));
		}

		/// <summary>
		/// Checks whether an item is related to the current change.
		/// </summary>
		/// <param name="item">A change to check whether it's related to this change.</param>
		/// <returns>True, if the change has a directive impact on the specified change.</returns>
		public override bool IsRelatedChange(IModelChange item)
		{
			return false;
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		public override int GetHashCode()
		{
			// The stream is left out, as Equals compares its bytes rather than its reference.
			return AdvancedMath.CalculateHashCode(base.GetHashCode(), _index, _remove);
		}

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
		/// <returns>
		/// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
		/// </returns>
		/// <exception cref="T:System.NullReferenceException">
		/// The <paramref name="obj"/> parameter is null.
		/// </exception>
		public override bool Equals(object obj)
		{
			AddRemoveItemInstruction rcast = obj as AddRemoveItemInstruction;
			return (base.Equals(obj) &&
				_index == rcast._index &&
				_remove == rcast._remove &&
				_previousItemStream.CompareBytes(rcast._previousItemStream));
		}

		/// <summary>
		/// Persists the change to a stream.
		/// </summary>
		/// <param name="stream">A stream to persist to.</param>
		public override void Save(Stream stream)
		{
			base.Save(stream);

			// The stream is wrapped in ProtectedStream so that disposing the writer does not close
			// the caller's stream; the base data is written first, then this class's fields.
			using (BinaryWriter ms = new BinaryWriter(new ProtectedStream(stream))) {
				ms.Write(_index);
				ms.Write(_remove);
				byte[] itemBytes = ((MemoryStream)_previousItemStream).ToArray();
				// The byte count is written before the bytes so Load knows exactly how many to
				// read back.
				ms.Write(itemBytes.Length);
				ms.Write(itemBytes);
			}
		}

		/// <summary>
		/// Loads the change from a stream.
		/// </summary>
		/// <param name="stream">A stream to load from.</param>
		public override void Load(Stream stream)
		{
			base.Load(stream);

			using (BinaryReader ms = new BinaryReader(new ProtectedStream(stream))) {
				// Fields must be read in the same order Save writes them: index, remove flag,
				// length, then bytes.
				_index = ms.ReadInt32();
				_remove = ms.ReadBoolean();
				int length = ms.ReadInt32();
				byte[] itemBytes = ms.ReadBytes(length);
				_previousItemStream = new MemoryStream(itemBytes);
			}
		}
	}
}
