/*
 * Editable role record holding int and Guid identifiers, names, description, UTC creation and
 * modification fields, and members.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Authorization.Interfaces
{
	public interface IAuthorizationRoleDefinition
	{
		int ID { get; set; }
		Guid Guid { get; set; }

		string Name { get; set; }

		string DisplayName { get; set; }

		string Description { get; set; }

		string CreatedBy { get; set; }

		DateTime CreatedDateUtc { get; set; }

		string ModifiedBy { get; set; }

		DateTime ModifiedDateUtc { get; set; }

		/// <summary>
		/// Getter only, so members change through the returned collection rather than by replacing
		/// it.
		/// </summary>
		ICollection<IIdentityReference> Members { get; }
	}
}
