using System;
using System.Collections.Generic;
using System.Diagnostics;
using SourceCode.Workflow.Authoring.Design.Serialization;
using SourceCode.Framework.Serialization;
using SourceCode.Workflow.Design;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	///		A class that represents the base class for a SmartObject Destination Rule. This class describes
	///		the behavioral characteristics of a <see cref="DestinationRule"/> within a <see cref="Process"/>. 
	///		It provides a mechanism for controlling the selection of SmartObject methods and the passing of data 
	///		to SmartObject methods for specific SmartObject services.
	/// </summary>
	public abstract class DestinationRule : ExecutableItem
	{
		/// <summary>
		/// This dictionary is created only when it is first requested and is returned empty by this
		/// class; subclasses override GetRoles to supply real roles.
		/// </summary>
		private Dictionary<string, string> _dummyRoles;

		/// <summary>
		/// Initializes a new instance of the <see cref="DestinationRule"/> class.
		/// </summary>
		public DestinationRule()
			: base()
		{
			PropertyName = "DestinationRule";
			SetModified( false );
		}

		/// <summary>
		/// Disposes of all resources.
		/// </summary>
		/// <param name="disposing">Dispose of managed resources.</param>
		protected override void Dispose( bool disposing )
		{
			// Guarding against a second dispose means the dictionary is cleared once and
			// base.Dispose is not called twice from here.
			if( IsDisposed )
				return;

			if( disposing )
			{
				if( _dummyRoles != null )
					_dummyRoles.Clear();

				_dummyRoles = null;
			}

			base.Dispose( disposing );
		}

		/// <summary>
		/// Creates the code generator based on the parent object for this instance.
		/// </summary>
		/// <returns></returns>
		internal override ExecutableItemCodeGenerator CreateGenerator()
		{
			return new ActivityDestinationRuleCodeGenerator(this);
		}

		/// <summary>
		/// Gets Dictionary of Key/Value pairs representing 
		/// all KO access roles that can be configured for this rule.
		/// </summary>
		/// <returns cref="Dictionary{TKey,TValue}"/> of Access Role Key/Values.</returns>
		protected internal virtual Dictionary<string, string> GetRoles()
		{
			// The same dictionary instance is returned on every call, so changes made by callers
			// persist for the life of the rule.
			if( IsDisposed )
				throw new ObjectDisposedException( this.GetType().Name );
			
			if( _dummyRoles == null )
				_dummyRoles = new Dictionary<string, string>();
			
			return _dummyRoles;
		}
	}
}
