/*
 * Stands for a model change that applies and reverts as an immediate success without touching the
 * model, and reports itself as a formatting change. Its only state is the id of the targeted item,
 * taken at construction; Save and Load write and read that id as one unsigned 32-bit value.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.IO;

namespace SourceCode.Runtime.Services.PersistableObjects
{
	/// <summary>
	/// Represents a dummy model change that needs to be applied to force an update.
	/// </summary>
	public class ForceUpdateChange : IModelChange, ISerializable, IDisposable
	{
		#region Stuff
		private uint _id;
		#endregion

		#region Accessors
		uint IModelChange.TargetItemId
		{
			get { return _id; }
		}

		ChangeType IModelChange.Type
		{
			get { return ChangeType.Formatting; }
		}

		InstructionResult IModelChange.Apply(IModel model)
		{
			return new InstructionResult(ResultStatus.Success);
		}

		InstructionResult IModelChange.Revert(IModel model)
		{
			return new InstructionResult(ResultStatus.Success);
		}
		#endregion

		#region Constructor

		/// <summary>
		/// Reads mi.Id at once, so mi must not be null.
		/// </summary>
		internal ForceUpdateChange(ModelItemBase mi)
		{
			_id = mi.Id;
		}

		#endregion

		#region Methods

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
		}

		public void Dispose()
		{
		}

		public void Save(Stream stream)
		{
			using (var br = new BinaryWriter(new ProtectedStream(stream)))
			{
				// Writes just the four-byte id, so Load must read exactly that much back.
				br.Write(_id);
			}
		}

		public void Load(Stream stream)
		{
			using (var br = new BinaryReader(new ProtectedStream(stream)))
			{
				_id = br.ReadUInt32();
			}
		}
		#endregion
	}
}
