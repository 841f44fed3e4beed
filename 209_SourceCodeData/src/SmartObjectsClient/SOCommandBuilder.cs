using System;
using System.Data.Common;
using System.Security.Permissions;
using System.Data;
using System.ComponentModel;
using System.Globalization;
using SourceCode.Data.Common;
using SourceCode.Data.Properties;

namespace SourceCode.Data.SmartObjectsClient
{
	/// <summary>
	/// This type supports the ADO.NET infrastructure and is not intended to be used directly from your code.
	/// </summary>
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	public sealed class SOCommandBuilder : System.Data.Common.DbCommandBuilder, IDisposable
	{
		#region Top Level Public Members
		/// <summary>
		/// This type supports the ADO.NET infrastructure and is not intended to be used directly from your code.
		/// </summary>
		public static void DeriveParameters(SOCommand command)
		{
			if (null == command)
			{
				throw new ArgumentNullException("command");
			}

			// The static method needs no builder instance, so only the null check runs here and no
			// disposal check applies.
			SOUtils.DeriveParameters(command);
		}
		#endregion

		#region Constructors/Destructors

		/// <summary>
		/// Creates a new <see cref="SOCommandBuilder"/> instance.
		/// </summary>
		public SOCommandBuilder()
		{
			// These values match the DefaultValue attributes on QuotePrefix and QuoteSuffix, so a
			// designer sees a new builder as unchanged. With them, QuoteIdentifier turns Customer
			// into [Customer].
			QuotePrefix = "[";
			QuoteSuffix = "]";
		}

		/// <summary>
		/// Creates a new <see cref="SOCommandBuilder"/> instance.
		/// </summary>
		/// <param name="adapter">A <see cref="SODataAdapter"/> object.</param>
		public SOCommandBuilder(SODataAdapter adapter)
			: this()
		{
			if (null == adapter)
			{
				throw new ArgumentNullException("adapter");
			}

			// The base DataAdapter setter calls SetRowUpdatingHandler, so this assignment also
			// subscribes the builder to the adapter's RowUpdating event.
			this.DataAdapter = adapter;
		}
		#endregion

		#region Properties

		#region HIDDEN DbCommandBuilder Properties
		/// <summary>
		/// This member supports the .NET Framework infrastructure and is not intended to be used directly from your code.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override CatalogLocation CatalogLocation
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				//There is no catalog so make it always return Start
				return CatalogLocation.Start;
			}
			set
			{
				// Assigned values are dropped; the getter always returns Start.
				if (_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}
			}
		}

		/// <summary>
		/// This member supports the .NET Framework infrastructure and is not intended to be used directly from your code.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string CatalogSeparator
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				//Always serialize separator as fully qualified SO object name
				return ".";
			}
			set
			{
				// Assigned values are dropped; the getter always returns a period.
				if (_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				//Always serialize separator as fully qualified SO object name
			}
		}

		/// <summary>
		/// This member supports the .NET Framework infrastructure and is not intended to be used directly from your code.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string SchemaSeparator
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				//Always serialize separator as fully qualified SO object name
				return ".";
			}
			set
			{
				// Assigned values are dropped; the getter always returns a period.
				if (_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				//Always serialize separator as fully qualified SO object name
			}
		}

		/// <summary>
		/// This member supports the .NET Framework infrastructure and is not intended to be used directly from your code.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("[")]
		public override string QuotePrefix
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				return base.QuotePrefix;
			}
			set
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				base.QuotePrefix = value;
			}
		}

		/// <summary>
		/// This member supports the .NET Framework infrastructure and is not intended to be used directly from your code.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("]")]
		public override string QuoteSuffix
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				return base.QuoteSuffix;
			}
			set
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				base.QuoteSuffix = value;
			}
		}

		/// <summary>
		/// This member supports the .NET Framework infrastructure and is not intended to be used directly from your code.
		/// </summary>
		[DefaultValue(null)]
		public new SODataAdapter DataAdapter
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				// This cast holds because an adapter only reaches the base field after
				// SetRowUpdatingHandler accepts it, and that method rejects every type except
				// SODataAdapter.
				return (SODataAdapter)base.DataAdapter;
			}
			set
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				base.DataAdapter = value;
			}
		}
		#endregion

		#endregion

		#region Methods
		/// <summary>
		/// Gets the automatically generated <see cref="SOCommand"/> object that is required to
		/// perform updates at the data source.
		/// </summary>
		/// <returns>The automatically generated <see cref="SOCommand"/> object that is required to
		/// perform deletions at the data source.</returns>
		/// <remarks>
		/// <para>After the Transact-SQL statements are generated for the first time, the application
		/// can configure the <see cref="SOCommand"/> object. The <see cref="GetDeleteCommand()"/> method
		/// returns the <see cref="SOCommand"/> object for configuration.</para>
		/// </remarks>
		public new SOCommand GetDeleteCommand()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			// Passing false makes the base name parameters by ordinal through
			// GetParameterName(int), for example @p1 and @p2.
			return GetDeleteCommand(false);
		}

		/// <summary>
		/// Gets the automatically generated <see cref="SOCommand"/> object that is required to
		/// perform updates at the data source.
		/// </summary>
		/// <param name="useColumnsForParameterNames">If <c>true</c>, generate parameter names matching column names if possible.
		/// If <c>false</c>, generate @p1, @p2, and so on.</param>
		/// <returns>The automatically generated <see cref="SOCommand"/> object that is required to
		/// perform deletions at the data source.</returns>
		/// <remarks>
		/// <para>After the Transact-SQL statements are generated, the application can configure the
		/// <see cref="SOCommand"/> (for example, when to call ExecuteNonQuery).</para>
		/// </remarks>
		public new SOCommand GetDeleteCommand(bool useColumnsForParameterNames)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			// The cast throws InvalidCastException if the base builds any command other than an
			// SOCommand.
			return (SOCommand)base.GetDeleteCommand(useColumnsForParameterNames);
		}

		/// <summary>
		/// Gets the automatically generated <see cref="SOCommand"/> object that is required to
		/// perform insertions at the data source.
		/// </summary>
		/// <returns>The automatically generated <see cref="SOCommand"/> object that is required to
		/// perform insertions at the data source.</returns>
		/// <remarks>
		/// <para>After the Transact-SQL statements are generated for the first time, the application
		/// can configure the <see cref="SOCommand"/> object. The <see cref="GetInsertCommand()"/> method
		/// returns the <see cref="SOCommand"/> object for configuration.</para>
		/// </remarks>
		public new SOCommand GetInsertCommand()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			// As with the delete command, false gives ordinal names such as @p1.
			return GetInsertCommand(false);
		}

		/// <summary>
		/// Gets the automatically generated <see cref="SOCommand"/> object that is required to
		/// perform updates at the data source.
		/// </summary>
		/// <param name="useColumnsForParameterNames">If <c>true</c>, generate parameter names matching column names if possible.
		/// If <c>false</c>, generate @p1, @p2, and so on.</param>
		/// <returns>The automatically generated <see cref="SOCommand"/> object that is required to
		/// perform insertions at the data source.</returns>
		/// <remarks>
		/// <para>After the Transact-SQL statements are generated, the application can configure the
		/// <see cref="SOCommand"/> (for example, when to call ExecuteNonQuery).</para>
		/// </remarks>
		public new SOCommand GetInsertCommand(bool useColumnsForParameterNames)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			return (SOCommand)base.GetInsertCommand(useColumnsForParameterNames);
		}

		/// <summary>
		/// Gets the automatically generated <see cref="SOCommand"/> object that is required to
		/// perform updates at the data source.
		/// </summary>
		/// <returns>The automatically generated <see cref="SOCommand"/> object that is required to
		/// perform updates at the data source.</returns>
		/// <remarks>
		/// <para>After the Transact-SQL statements are generated for the first time, the application
		/// can configure the <see cref="SOCommand"/> object. The <see cref="GetUpdateCommand()"/> method
		/// returns the <see cref="SOCommand"/> object for configuration.</para>
		/// </remarks>
		public new SOCommand GetUpdateCommand()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			// As with the delete command, false gives ordinal names such as @p1.
			return GetUpdateCommand(false);
		}

		/// <summary>
		/// Gets the automatically generated <see cref="SOCommand"/> object that is required to
		/// perform updates at the data source.
		/// </summary>
		/// <param name="useColumnsForParameterNames">If <c>true</c>, generate parameter names matching column names if possible.
		/// If <c>false</c>, generate @p1, @p2, and so on.</param>
		/// <returns>The automatically generated <see cref="SOCommand"/> object that is required to
		/// perform updates at the data source.</returns>
		/// <remarks>
		/// <para>After the Transact-SQL statements are generated, the application can configure the
		/// <see cref="SOCommand"/> (for example, when to call ExecuteNonQuery).</para>
		/// </remarks>
		public new SOCommand GetUpdateCommand(bool useColumnsForParameterNames)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			return (SOCommand)base.GetUpdateCommand(useColumnsForParameterNames);
		}

		/// <summary>
		/// This member overrides <see cref="M:System.Data.Common.DbCommandBuilder.QuoteIdentifier(System.String)"/>.
		/// </summary>
		public override string QuoteIdentifier(string unquotedIdentifier)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			// An empty name is rejected with the same ArgumentNullException as null.
			if (string.IsNullOrEmpty(unquotedIdentifier))
			{
				throw new ArgumentNullException("unquotedIdentifier");
			}

			// With the default quotes, Order Total becomes [Order Total]. Culture has no effect on
			// string arguments.
			return string.Format(CultureInfo.CurrentCulture, "{0}{1}{2}", QuotePrefix, unquotedIdentifier, QuoteSuffix);
		}

		/// <summary>
		/// This member overrides <see cref="M:System.Data.Common.DbCommandBuilder.UnquoteIdentifier(System.String)"/>.
		/// </summary>
		public override string UnquoteIdentifier(string quotedIdentifier)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			if (string.IsNullOrEmpty(quotedIdentifier))
			{
				throw new ArgumentNullException("quotedIdentifier");
			}

			// Trimming first means that " [Name] " and "[Name]" reach RemoveQuotes as the same
			// text.
			return StrUtils.RemoveQuotes(quotedIdentifier.Trim());
		}
		#endregion

		#region Protected
		/// <summary>
		/// Applies the parameter information.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		/// <param name="row">The row.</param>
		/// <param name="statementType">one of the <see cref="StatementType"/> values.</param>
		/// <param name="whereClause">if set to <c>true</c> [where clause].</param>
		protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			// Parameters passed to this builder must be SOParameter; any other type throws
			// InvalidCastException here.
			SOParameter p = (SOParameter)parameter;
			// Each schema column is optional. When a column is absent, the parameter keeps the
			// value it already has.
			if (row.Table.Columns.Contains("ProviderType"))
			{
				// ProviderType must hold an SODbType name or number as text. Enum.Parse is
				// case-sensitive and throws ArgumentException otherwise, including for DBNull,
				// whose text is empty.
				p.SODbType = (SODbType)Enum.Parse(typeof(SODbType), row["ProviderType"].ToString());
			}

			if (row.Table.Columns.Contains("PropertyName"))
			{
				p.SourceColumn = row["PropertyName"].ToString();
			}

			//Apply nullability
			if (row.Table.Columns.Contains("Nullable"))
			{
				// This unboxing needs a bool in the Nullable column; DBNull throws
				// InvalidCastException.
				p.SourceColumnNullMapping = (bool)row["Nullable"];
			}
		}

		/// <summary>
		/// Returns the name of the specified parameter prefixed with @.
		/// </summary>
		/// <param name="parameterName">the partial name of the parameter.</param>
		/// <returns>
		/// The full name of the parameter.
		/// </returns>
		protected override string GetParameterName(string parameterName)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			// For example, Name becomes @Name.
			return string.Format(CultureInfo.CurrentCulture, "@{0}", parameterName);
		}

		/// <summary>
		/// Returns the name of the specified parameter in the format of @p#.
		/// </summary>
		/// <param name="parameterOrdinal">The number to be included as part of the parameter's name.</param>
		/// <returns>
		/// The name of the parameter with the specified number appended as part of the parameter name.
		/// </returns>
		protected override string GetParameterName(int parameterOrdinal)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			// For example, ordinal 3 becomes @p3.
			return string.Format(CultureInfo.CurrentCulture, "@p{0}", parameterOrdinal);
		}

		/// <summary>
		/// Returns the placeholder for the parameter in the associated SQL statement.
		/// </summary>
		/// <param name="parameterOrdinal">The number to be included as part of the parameter's name.</param>
		/// <returns>
		/// The name of the parameter with the specified number
		/// appended as part of the parameter name.
		/// </returns>
		protected override string GetParameterPlaceholder(int parameterOrdinal)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			// The placeholder in the generated text is the same as the parameter name, so text and
			// parameters match by name; both use @p3.
			return GetParameterName(parameterOrdinal);
		}

		/// <summary>
		/// This member overrides <see cref="DbCommandBuilder.InitializeCommand"/>
		/// </summary>
		protected override System.Data.Common.DbCommand InitializeCommand(System.Data.Common.DbCommand command)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			// The cast throws InvalidCastException if the base returns a command other than an
			// SOCommand.
			return (SOCommand)base.InitializeCommand(command);
		}

		/// <summary>
		/// Sets the handler.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			// The handler below needs the RowUpdating event of SODataAdapter, so other adapter
			// types raise ArgumentException.
			SODataAdapter SOadapter = adapter as SODataAdapter;
			if (null == SOadapter)
			{
				throw new ArgumentException(Resources.ADP_E_ArgumentType, "adapter");
			}

			// The base DataAdapter setter calls this method twice: once for the outgoing adapter
			// while it is still stored, then once for the incoming adapter before it is stored.
			// Comparing against the stored adapter tells the two calls apart, so each adapter is
			// subscribed once and unsubscribed once.
			if (adapter == base.DataAdapter)
			{
				// if we are still associated with the same adapter, unhook the event first
				SOadapter.RowUpdating -= new EventHandler<SORowUpdatingEventArgs>(SORowUpdatingHandler);
			}
			else
			{
				// otherwise, add the event hook
				SOadapter.RowUpdating += new EventHandler<SORowUpdatingEventArgs>(SORowUpdatingHandler);
			}
		}
		#endregion

		#region Private Members
		private void SORowUpdatingHandler(object sender, SORowUpdatingEventArgs ruevent)
		{
			// This hands the event to the base, which supplies the generated insert, update or
			// delete command for the row being sent.
			RowUpdatingHandler(ruevent);
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			//called from: public void Dispose(), ~SOCommandBuilder() - don't do anything if already disposed
			if (_disposed)
			{
				// Repeated calls still pass through to the base.
				base.Dispose(disposing);
				return;
			}

			// The flag is set only after the base has run. Base disposal clears DataAdapter, which
			// calls SetRowUpdatingHandler to unhook the event, and that method throws
			// ObjectDisposedException once the flag is true.
			base.Dispose(disposing);

			//setting _disposed:
			//1. prevents further method calls, that couldn't work, in theory
			//2. enables multi-dispose
			_disposed = true;
		}

		#region Local Variables
		/// <summary>
		/// Most members check this first and throw ObjectDisposedException once it is true.
		/// </summary>
		private bool _disposed;
		#endregion
	}
}
