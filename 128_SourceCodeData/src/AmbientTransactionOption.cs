using System.Diagnostics.CodeAnalysis;

namespace SourceCode.Data
{
	/// <summary>Specifies ambient or transparent (default) semantic for nested transactions opened from the same database server.</summary>
	/// <remarks>Most data providers handle this automatically, but the SQL data provider must defer to the caller to indicate whether a transaction is nested.</remarks>
	[SuppressMessage("Microsoft.Naming", "CA1717:OnlyFlagsEnumsShouldHavePluralNames")]
	public enum AmbientTransactionOption
	{
		/// <summary>Same semantic as <see cref="System.Transactions.TransactionScopeOption.Required"/>.</summary>
		Required,
		/// <summary>Same semantic as <see cref="System.Transactions.TransactionScopeOption.RequiresNew"/>.</summary>
		RequiresNew,
		/// <summary>Same semantic as <see cref="System.Transactions.TransactionScopeOption.Suppress"/>.</summary>
		Suppress,
		/// <summary>Ignores the database server vendor semantic and asks the CLR to determine the current ambient transaction.</summary>
		Optional,
		New = RequiresNew,
		/// <summary>The transparent (default) semantic: same as <see cref="Required"/>.</summary>
		Default = Required,
		/// <summary>No other semantic asked for: the default, <see cref="Required"/>.</summary>
		None = Required,
		// The names the SmartBox broker gives these options.
		CreateOrparticipate = Required,
		CreateNew = RequiresNew,
		TransactionRequired = Required
	}
}
