namespace SourceCode.Hosting.Runtime.IdentityService
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Data.Common;
  using System.Linq;

  /// <summary>
  /// A database parameter for the Identity service.
  /// </summary>
  public class ISDbParameter : DbParameter
  {
    /// <summary>
    /// The parameter name.
    /// </summary>
    private string _parametername = string.Empty;

    /// <summary>
    /// These backing fields start at the enum and type defaults, because neither constructor
    /// assigns them; only the DB type is set to String.
    /// </summary>
    private DbType _dbtype;
    private ParameterDirection _direction;
    private bool _isnullable;
    private int _size;

    /// <summary>
    /// The source column.
    /// </summary>
    private string _sourcecolumn = string.Empty;

    private bool _sourcecolumnnullmapping;
    private DataRowVersion _sourceversion;
    private object _value;

    /// <summary>
    /// Initializes a new instance of the <see cref="ISDbParameter"/> class. 
    /// </summary>
    /// <param name="kvPair">
    /// The kv pair. 
    /// </param>
    public ISDbParameter(KeyValuePair<string, InputValue> kvPair)
    {
      // Only the InputValue's Item becomes the value. Its Type is dropped, so a nested item is
      // passed on as the object itself, not as provider XML.
      _parametername = kvPair.Key;
      _value = kvPair.Value.Item;
      // Every parameter built here is typed as a string, whatever the runtime type of the value.
      // Callers that need another type must set DbType afterwards.
      _dbtype = DbType.String;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ISDbParameter"/> class. 
    /// </summary>
    /// <param name="key">
    /// The key. 
    /// </param>
    /// <param name="value">
    /// The value. 
    /// </param>
    public ISDbParameter(string key, object value)
    {
      // A null key is stored as given. The empty-string default for the name only applies to
      // instances that never reach this assignment.
      _parametername = key;
      _value = value;
      _dbtype = DbType.String;
    }

    /// <summary>
    /// Gets or sets the DB type.
    /// </summary>
    /// <value>The DB type.</value>
    /// <returns>One of the <see cref="T:System.Data.DbType" /> values. The default is <see cref="F:System.Data.DbType.String" />.</returns>
    /// <PermissionSet><IPermission class="System.Security.Permissions.FileIOPermission, mscorlib, Version=2.0.3600.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Read="*AllFiles*" PathDiscovery="*AllFiles*" /><IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=2.0.3600.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="InfrastructurePermission" /></PermissionSet>
    public override DbType DbType
    {
      get { return _dbtype; }

      set { _dbtype = value; }
    }

    /// <summary>
    /// Gets or sets ISDbParameter.Direction.
    /// </summary>
    /// <value>The direction.</value>
    /// <returns>One of the <see cref="T:System.Data.ParameterDirection" /> values.</returns>
    public override ParameterDirection Direction
    {
      get { return _direction; }

      set { _direction = value; }
    }

    /// <summary>
    /// Gets or sets ISDbParameter.IsNullable.
    /// </summary>
    /// <value>The is nullable.</value>
    /// <returns>true if null values are accepted; otherwise, false. The default is false. </returns>
    public override bool IsNullable
    {
      get { return _isnullable; }

      set { _isnullable = value; }
    }

    /// <summary>
    /// Gets or sets ISDbParameter.ParameterName.
    /// </summary>
    /// <returns>The name of the <see cref="T:System.Data.Common.DbParameter" />. The default is an empty string ("").</returns>
    /// <PermissionSet><IPermission class="System.Security.Permissions.FileIOPermission, mscorlib, Version=2.0.3600.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Read="*AllFiles*" PathDiscovery="*AllFiles*" /><IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=2.0.3600.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="InfrastructurePermission" /></PermissionSet>
    public override string ParameterName
    {
      get { return _parametername; }

      set { _parametername = value; }
    }

    /// <summary>
    /// The reset DB type.
    /// </summary>
    public override void ResetDbType()
    {
    }

    /// <summary>
    /// Gets or sets ISDbParameter.Size.
    /// </summary>
    /// <returns>The maximum size, in bytes, of the data within the column. The default value is inferred from the parameter value.</returns>
    /// <PermissionSet><IPermission class="System.Security.Permissions.FileIOPermission, mscorlib, Version=2.0.3600.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Read="*AllFiles*" PathDiscovery="*AllFiles*" /><IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=2.0.3600.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="InfrastructurePermission" /></PermissionSet>
    public override int Size
    {
      get { return _size; }

      set { _size = value; }
    }

    /// <summary>
    /// Gets or sets ISDbParameter.SourceColumn.
    /// </summary>
    /// <returns>The name of the source column mapped to the <see cref="T:System.Data.DataSet" /> and used for loading or returning the <see cref="P:System.Data.Common.DbParameter.Value" />.</returns>
    public override string SourceColumn
    {
      get { return _sourcecolumn; }

      set { _sourcecolumn = value; }
    }

    /// <summary>
    /// Gets or sets ISDbParameter.SourceColumnNullMapping.
    /// </summary>
    /// <value>The source column null mapping.</value>
    /// <returns>true if the source column is nullable; false if it is not.</returns>
    public override bool SourceColumnNullMapping
    {
      get { return _sourcecolumnnullmapping; }

      set { _sourcecolumnnullmapping = value; }
    }

    /// <summary>
    /// Gets the ISDbParameter.SourceVersion.
    /// </summary>
    /// <value>The source version.</value>
    /// <returns>One of the <see cref="T:System.Data.DataRowVersion" /> values.</returns>
    public override DataRowVersion SourceVersion
    {
      // This always reports Current, whatever was assigned. The setter's value is stored in a
      // field that this getter never reads.
      get { return DataRowVersion.Current; }

      // This assignment has no effect on what SourceVersion returns.
      set { _sourceversion = value; }
    }

    /// <summary>
    /// Gets or sets ISDbParameter.Value.
    /// </summary>
    /// <value>The value.</value>
    /// <returns>An <see cref="T:System.Object" /> that is the value of the parameter. The default value is null.</returns>
    public override object Value
    {
      // The value is held by reference as passed. No conversion to the declared DbType happens
      // here.
      get { return _value; }

      set { _value = value; }
    }
  }
}
