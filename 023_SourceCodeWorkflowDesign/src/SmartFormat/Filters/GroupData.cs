/*
 * Describes a node in a tree of groups: a Start and an End integer plus child GroupData nodes held
 * in a GroupDataCollection that this node owns. Save, load and clone recurse through the children,
 * so a whole tree is written, read or copied from its root. Dispose releases the children the same
 * way.
 */
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SmartFormat.Filters
{

	public class GroupData : PersistableContainerObject
	{

		private int _start;

		private int _end;

		private GroupDataCollection _groups;

		public GroupData()
		{
			// The child collection is created with this node as parent, so OnSave can read
			// _groups.Count without a null check until Dispose.
			Groups = new GroupDataCollection(this);
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
			// Only positive bounds are written. A value of 0 or below is absent on save and loads
			// back as 0; for example, Start = -1 returns as 0.
			if (_start > 0)
			{
				content.SetProperty("Start", _start);
			}
			if (_end > 0)
			{
				content.SetProperty("End", _end);
			}
			if (_groups.Count > 0)
			{
				content.SetListProperty("Groups", Groups);
			}
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			if (content.HasProperty("Start"))
			{
				Start = content.GetPropertyAsInteger("Start");
			}
			if (content.HasProperty("End"))
			{
				End = content.GetPropertyAsInteger("End");
			}
			if (content.HasProperty("Groups"))
			{
				// Children are added into the existing collection rather than a new one.
				content.GetListProperty("Groups", Groups);
			}
		}

        public override T Clone<T>()
        {
            var data = base.Clone<GroupData>();

			data.Start = Start;
			data.End = End;
			// Each child goes through its own Clone, which recurses in turn, and is appended in
			// the same order.
			foreach (GroupData group in this.Groups)
			{
				data.Groups.Add(group.Clone<GroupData>());
			}
			return data as T;
		}

		internal string GetRuntimeData()
		{
			StringBuilder output = new StringBuilder();
			XmlWriterSettings settings = new XmlWriterSettings();
			try
			{
				settings.ConformanceLevel = ConformanceLevel.Auto;
				using (XmlWriter.Create(output, settings))
				{
				}
				return output.ToString();
			}
			finally
			{
				output = null;
				settings = null;
			}
		}

		public int Start
		{
			get
			{
				return _start;
			}
			set
			{
				OnNotifyPropertyChanged<int>("Start", ref _start, value);
			}
		}

		public int End
		{
			get
			{
				return _end;
			}
			set
			{
				OnNotifyPropertyChanged<int>("End", ref _end, value);
			}
		}

		public GroupDataCollection Groups
		{
			get
			{
				return _groups;
			}
			set
			{
				OnNotifyPropertyChanged<GroupDataCollection>("Groups", ref _groups, value);
			}
		}

		protected override IEnumerable ContainedList
		{
			get
			{
				return null;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_groups != null)
				{
					_groups.Dispose();
				}
			}
			_groups = null;
			base.Dispose(disposing);
		}

	}

}
