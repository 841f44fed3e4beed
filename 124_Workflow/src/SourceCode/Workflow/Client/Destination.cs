using System;

using SourceCode.Workflow.Runtime;

namespace SourceCode.Workflow.Client
{
	/// <summary>
	/// Specifies a destination for forwarding a worklist item to
	/// </summary>
	public class Destination
	{
		#region Members

		/// <summary>
		/// ID
		/// </summary>
		internal ValueType m_ID;

		/// <summary>
		/// User Name
		/// </summary>
		internal string m_Name;

		/// <summary>
		/// Destination Type
		/// </summary>
		internal DestinationType m_DestinationType;

		/// <summary>
		/// Destination Action List
		/// </summary>
		internal AllowedActions m_Actions;

		#endregion Members


		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="Name"></param>
		/// <param name="type"></param>
		public Destination(string Name, DestinationType type)
		{
			// Boxed 0 until Load reads an ID from the server; Save unboxes it as int.
			m_ID = 0;
			m_Name = Name;
			m_DestinationType = type;
			m_Actions = new AllowedActions();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="Name"></param>
		public Destination(string Name)
		{
			m_ID = 0;
			m_Name = Name;
			m_DestinationType = DestinationType.User;
			m_Actions = new AllowedActions();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public Destination()
		{
			m_ID = 0;
			m_Name = string.Empty;
			m_DestinationType = DestinationType.User;
			m_Actions = new AllowedActions();
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// ID
		/// </summary>
		public ValueType ID => m_ID;

		/// <summary>
		/// User Name
		/// </summary>
		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		/// <summary>
		/// Destination Type
		/// </summary>
		public DestinationType DestinationType
		{
			get { return m_DestinationType; }
			set { m_DestinationType = value; }
		}

		/// <summary>
		/// AllowdActions
		/// </summary>
		public AllowedActions AllowedActions => m_Actions;

		#endregion Properties


		#region Methods

		/// <summary>
		/// Loads this object from an archive object
		/// </summary>
		public virtual void Load(ArchiveX ar)
		{
			m_ID = ar.GetInt32();
			m_Name = ar.GetString();
			m_DestinationType = (DestinationType) ar.GetInt16();
			// The allowed-actions list is only part of the message from version 12 on, so Save
			// must use the same threshold.
			if (ar.Version >= 12)
				m_Actions.Load(ar);
		}

		/// <summary>
		/// Saves to an archive object
		/// </summary>
		public virtual void Save(ArchiveX ar)
		{
			// The cast only works while m_ID holds a boxed int, which is what the constructors and
			// Load put there.
			ar.AddInt32((int) m_ID);
			ar.AddString(m_Name);
			ar.AddInt16((short) m_DestinationType);
			if (ar.Version >= 12)
				m_Actions.Save(ar);
			// Update is called after each destination as well as after the whole list, as the
			// archive requires.
			ar.Update();
		}

		#endregion Methods
	}
}
