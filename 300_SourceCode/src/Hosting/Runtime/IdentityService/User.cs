/*
 * User identity that starts with empty Name, Description, Email and Manager properties and maps
 * its user ID and user name onto the fully qualified name.
 */
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Runtime.IdentityService
{
	internal class User : Identity, IUser
	{

		internal User( FQName fqn )
			: base( fqn, IdentityType.User )
		{
			this.Properties[ "Name" ] = "";
			this.Properties[ "Description" ] = "";
			this.Properties[ "Email" ] = "";
			this.Properties[ "Manager" ] = "";
		}

		protected User()
		{
			this.Properties[ "Name" ] = "";
			this.Properties[ "Description" ] = "";
			this.Properties[ "Email" ] = "";
			this.Properties[ "Manager" ] = "";
		}

		public string UserID
		{
			get
			{
				return this.FullyQualifiedName.FQN;
			}
			set
			{
				// Replaces the whole FQName and then copies its FullName into the Name property.
				this.FullyQualifiedName = new FQName( value );
				this.Properties[ "Name" ] = this.FullyQualifiedName.FullName;
			}
		}

		public string UserName
		{
			get
			{
				return this.FullyQualifiedName.FullName;
			}
			set
			{
				// Unlike UserID, this keeps the existing FQName, changes only its Name, and leaves
				// the Name property unchanged.
				this.FullyQualifiedName.Name = new FQName( value ).FullName;
			}
		}

		protected override Identity OnCreateInstance()
		{
			// Goes through the protected constructor, so the new instance starts with the same
			// four empty properties.
			return new User();
		}


		#region IUser Members

		IDictionary<string, object> IUser.Properties
		{
			get
			{
				return this.Properties;
			}
			set
			{
				this.Properties = value;
			}
		}

		#endregion
	}
}
