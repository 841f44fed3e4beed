using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.K2UMI;

namespace SQLUM
{
	/// <summary>
	/// A user of the CustomUM tables, with the users it manages once GetUser has read them.
	/// </summary>
	public class K2User : IK2User2
	{
		string mName;
		string mDescription;
		string mEmail;
		string mManager;
		ArrayList mManagedUsers = new ArrayList();
		Dictionary<string, object> mProperties = new Dictionary<string, object>();

		public K2User()
		{
		}

		public K2User(string Name, string Description, string Email, string Manager, string DisplayName)
		{
			mName = Name;
			mDescription = Description;
			mEmail = Email;
			mManager = Manager;
			mProperties.Add("Name", Name);
			mProperties.Add("Description", Description);
			mProperties.Add("Email", Email);
			mProperties.Add("Manager", Manager);
			mProperties.Add("DisplayName", DisplayName);
		}

		public string Name
		{
			get { return mName; }
			set { mName = value; }
		}

		public string Description
		{
			get { return mDescription; }
			set { mDescription = value; }
		}

		public string Email
		{
			get { return mEmail; }
			set { mEmail = value; }
		}

		public string Manager
		{
			get { return mManager; }
			set { mManager = value; }
		}

		public ArrayList ManagedUsers
		{
			get { return mManagedUsers; }
		}

		public IDictionary<string, object> Properties
		{
			get { return mProperties; }
		}

		/// <summary>
		/// Takes the names of the users this user manages.
		/// </summary>
		internal void PopulateUserList(ArrayList Users)
		{
			mManagedUsers = Users;
		}
	}
}
