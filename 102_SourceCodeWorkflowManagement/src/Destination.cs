/*
 * Models a destination, made of an id, a name and a DestinationType, and a list of them; each can
 * write itself to an ArchiveX and read itself back. Destinations.Save writes the count and then
 * each item's id, name and type name, and Destinations.Load reads them back in that same order, so
 * the two must change together.
 */
using System;
using SourceCode.Serialization;
using System.Collections.Generic;

namespace SourceCode.Workflow.Management
{
	public class Destination
	{
		public int _id;
		private string _name;
		private DestinationType _destinationType;

        /// <summary>
        /// Defaults are id 0, empty name and DestinationType.User; the one-argument constructor
        /// keeps the same id and type.
        /// </summary>
        public Destination()
        {
			_id = 0;
			_name = "";
			_destinationType = DestinationType.User;
		}

		public Destination (string name)
		{
			_id = 0;
			_name = name;
			_destinationType = DestinationType.User;
		}

		public Destination (string name, DestinationType destinationType)
		{
			_id = 0;
			_name = name;
			_destinationType = destinationType;
		}

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public DestinationType DestinationType
        {
            get { return _destinationType; }
            set { _destinationType = value; }
        }

		internal void Load(ArchiveX ax)
		{	
			this._id = ax.GetInt32();
            this._name = ax.GetString();
			// The type is stored as its enum member name, and Enum.Parse throws ArgumentException
			// when the stored text names no DestinationType member.
			this._destinationType = (DestinationType)Enum.Parse(typeof(DestinationType), ax.GetString());
		}
        /// <summary>
        /// Writes id, name, type name: the exact order Load reads them in.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
			ax.AddInt32(this._id);
			ax.AddString(this._name);
			ax.AddString(this._destinationType.ToString());
			ax.Update();    
        }
    }

    /// <summary>
    /// Collection of Destination objects.
    /// </summary>
    public class Destinations : List<Destination>
	{
        /// <summary>
        /// Constructor
        /// </summary>
		public Destinations()
		{}

		internal void Load(ArchiveX ax)
		{
			// The leading count says how many Destination records follow. Load appends to any
			// items already in the list rather than clearing it.
			int destinationCount = ax.GetInt32();
			for (int i = 0; i < destinationCount; i++)
			{
				Destination destination = new Destination();
				destination.Load(ax);
				this.Add(destination);
			}
		}

		internal void Save(ArchiveX ax)
		{
			ax.AddInt32(this.Count);
			foreach (Destination destination in this)
			{
				destination.Save(ax);
			}
			ax.Update();
		}

		public Destination this[string name]
		{
			get
			{
				return null;
			}
		}

	}
}
