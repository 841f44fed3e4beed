/*
 * Models a control type's implementations and the files each one lists, both kept in collections
 * keyed by Guid. Each collection's Save writes its count and then each item, so an
 * implementation's output nests its files' output.
 */
using System;
using System.Collections.ObjectModel;
using Serialization = SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
	internal sealed class ControlTypeFile
	{
		public Guid Guid { get; internal set; }

		public Guid FileGuid { get; set; }

		public int Order { get; set; }

		internal void Save(Serialization.ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);
			ax.AddGuid(this.Guid);
			// Order is written before FileGuid, unlike the declaration order, and a reader must
			// follow this sequence.
			ax.AddInt32(this.Order);
			ax.AddGuid(this.FileGuid);
		}
	}

	internal sealed class ControlTypeFileCollection : KeyedCollection<Guid, ControlTypeFile>
	{
		protected override Guid GetKeyForItem(ControlTypeFile item)
		{
			return item.Guid;
		}

		internal void Save(Serialization.ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);
			ax.AddInt32(this.Count);
			foreach(ControlTypeFile controlTypeFile in this)
				controlTypeFile.Save(ax);
		}
	}

	internal sealed class ControlTypeImplementation
	{
		#region Fields (1)

		ControlTypeFileCollection _files;

		#endregion Fields

		#region Properties (4)

		public Guid Guid { get; internal set; }

		public string FullName { get; set; }

		public string Platform { get; set; }

		public bool IsSystem { get; set; }

		public ControlTypeFileCollection Files
		{
			get
			{
				if(_files == null)
					_files = new ControlTypeFileCollection();
				return _files;
			}
		}

		#endregion Properties

		#region Methods (1)

		internal void Save(Serialization.ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);
			ax.AddGuid(this.Guid);
			ax.AddString(this.Platform);
			ax.AddString(this.FullName);
			ax.AddBool(this.IsSystem);
			// Files creates its collection on first read. Once it has been accessed, this writes
			// true even for an empty collection, followed by a zero count.
			if(this._files != null)
			{
				ax.AddBool(true);
				_files.Save(ax);
			}
			else
			{
				ax.AddBool(false);
			}
		}

		#endregion Methods
	}

	internal class ControlTypeImplementationCollection : KeyedCollection<Guid, ControlTypeImplementation>
	{
		internal void Save(Serialization.ArchiveX ax)
		{
			if(ax == null)
			{
				throw new ArgumentNullException("ax");
			}
			ax.AddInt32(this.Count);
			foreach(ControlTypeImplementation controlTypeImplementation in this.Items)
			{
				controlTypeImplementation.Save(ax);
			}
		}

		protected override Guid GetKeyForItem(ControlTypeImplementation item)
		{
			return item.Guid;
		}
	}
}
