using System;

namespace SourceCode.Runtime.Services.Extensibility
{
	/// <summary>
	/// The jobs a handler takes on for the types it declares with <see cref="HandlesTypeAttribute"/>.
	/// </summary>
	[Flags]
	public enum HandlesTypeFlags
	{
		None = 0,

		/// <summary>
		/// Alters the persisted form of the type's objects when the model is saved.
		/// </summary>
		Alter = 0x1,

		/// <summary>
		/// Shreds the type out of its persisted documents and writes model changes back into them:
		/// the job of <see cref="Alter"/>.
		/// </summary>
		ShredOut = Alter,

		/// <summary>
		/// Serves the type to designers.
		/// </summary>
		Design = 0x2,

		/// <summary>
		/// Filters the type's items on export.
		/// </summary>
		ExportFilter = 0x4,

		/// <summary>
		/// Serves references to the type.
		/// </summary>
		Reference = 0x8,

		/// <summary>
		/// Serves the values of the type.
		/// </summary>
		Value = 0x10,

		/// <summary>
		/// Provides items of the type.
		/// </summary>
		Provider = 0x20,

		/// <summary>
		/// Receives items of the type.
		/// </summary>
		Receiver = 0x40,

		SupportsAll = Alter | Design | ExportFilter | Reference | Value | Provider | Receiver,

		/// <summary>
		/// Answers a deployment session's queries for the type's items: get, find, definitions and
		/// versions.
		/// </summary>
		Query = 0x80,

		Get = Query,

		/// <summary>
		/// Compares the type's items with the target.
		/// </summary>
		Compare = 0x100,

		/// <summary>
		/// Validates the type's items.
		/// </summary>
		Validate = 0x200,

		/// <summary>
		/// Deploys the type's items, in the order the deployment sorts them; declaring it also makes
		/// the type one that is packaged.
		/// </summary>
		DeploymentOrchestration = 0x400,

		Deploy = DeploymentOrchestration,

		/// <summary>
		/// Serves the type's items themselves, rather than their members.
		/// </summary>
		Item = 0x800,

		Create = 0x1000,

		Add = Create,

		Update = 0x2000,

		Delete = 0x4000,

		/// <summary>
		/// Handles the types derived from the declared base type.
		/// </summary>
		DerivedTypes = 0x8000,

		/// <summary>
		/// Every job a session has for the type's items and members.
		/// </summary>
		MemberAll = Query | Compare | Validate | DeploymentOrchestration | Item | Create | Update | Delete,

		DefaultMembers = MemberAll,

		All = SupportsAll | MemberAll | DerivedTypes,

		/// <summary>
		/// The jobs of a declaration that names no flags: all of them.
		/// </summary>
		Default = All,

		// The SharePoint runtime services (part 260) declare these jobs of theirs; no session reads
		// them apart from the bits above.
		Collation = 0x10000,
		CollationDependent = 0x20000,
		SchemaMonitor = 0x40000,
		SchemaMonitorAlways = 0x80000,
		GetOperations = 0x100000,
		NameMatch = 0x200000,
		FindRefs = 0x400000,
		AllowChildTypes = 0x800000,
		Complex = 0x1000000,
		CheckDerivedConstraint = 0x2000000,
		Type = 0x4000000,
		Source = 0x8000000,
		References = 0x10000000,
		TypeSpecification = 0x20000000,
		Definition = 0x40000000,
		DefinitionTypeRef = 1 << 31
	}
}
