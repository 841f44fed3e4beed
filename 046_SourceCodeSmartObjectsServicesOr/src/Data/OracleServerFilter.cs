using System;
using System.Data;
using SourceCode.SmartObjects.Services.Service.Filters;
using SourceCode.SmartObjects.Services.ServiceSDK;
using Types = SourceCode.SmartObjects.Services.ServiceSDK.Types;
using OD = Oracle.DataAccess.Client;

namespace SourceCode.SmartObjects.Services.Oracle.Data
{
  /// <summary>
	/// The OracleServerFilter is a specific filter for transforming Service SDK filters 
	/// to oracle SQL
	/// </summary>
	public class OracleServerFilter : FilterBase
	{
		/// <summary>
		/// Oracle command parameter array.
		/// </summary>
		private OD.OracleParameter[] _parameters;
    
		/// <summary>
		/// Number of parameters created so far.
		/// </summary>
		private int _pos;

    private const string filterParam = "filterParam";
    private const string VariableMarker = ":";

    #region Constructors

		/// <summary>
		/// Oracle Command SQL parameters used in a parameterized stored procedures and sql text.
		/// </summary>
		internal OD.OracleParameter[] Parameters
		{
			get{return _parameters;}
		}

    public OracleServerFilter(string whereclause, bool trimTrailingSpaces, bool caseSensitiveFiltering)
      : base(whereclause)
		{
            // The column name goes into {0} inside double quotes, which makes Oracle match the
            // identifier exactly as written, including case.
            FilterFormat = "{0}";
            if (caseSensitiveFiltering)
            {
                if (trimTrailingSpaces)
                {
                    // Case sensitive and trim trailing spaces
                    EqualFormat = "TRIM(TRAILING FROM \"{0}\") = {1}";
                    // The wildcards are joined onto the bound value with ||, so a % or _ inside
                    // the value itself still acts as a LIKE wildcard.
                    ContainsFormat = "TRIM(TRAILING FROM \"{0}\") like '%' || {1} || '%'";
                    StartsWithFormat = "TRIM(TRAILING FROM \"{0}\") like {1} || '%'";
                    EndsWithFormat = "TRIM(TRAILING FROM \"{0}\") like '%' || {1}";
                }
                else
                {
                    // Case sensitive and dont trim trailing spaces
                    EqualFormat = "\"{0}\" = {1}";
                    ContainsFormat = "\"{0}\" like '%' || {1} || '%'";
                    StartsWithFormat = "\"{0}\" like {1} || '%'";
                    EndsWithFormat = "\"{0}\" like '%' || {1}";
                }
            }
            else
            if (trimTrailingSpaces)
            {
                // Not case sensitive but trim trailing spaces
                EqualFormat = "TRIM(TRAILING FROM LOWER(\"{0}\")) = LOWER({1})";
                ContainsFormat = "TRIM(TRAILING FROM LOWER(\"{0}\")) like '%' || LOWER({1}) || '%'";
                StartsWithFormat = "TRIM(TRAILING FROM LOWER(\"{0}\")) like LOWER({1}) || '%'";
                EndsWithFormat = "TRIM(TRAILING FROM LOWER(\"{0}\")) like '%' || LOWER({1})";
            }
            else
            {
                // Not case sensitive and dont trim trailing spaces
                EqualFormat = "LOWER(\"{0}\") = LOWER({1})";
                ContainsFormat = "LOWER(\"{0}\") like '%' || LOWER({1}) || '%'";
                StartsWithFormat = "LOWER(\"{0}\") like LOWER({1}) || '%'";
                EndsWithFormat = "LOWER(\"{0}\") like '%' || LOWER({1})";
            }

            GreaterThanFormat = "\"{0}\" > {1}";
            LessThanFormat = "\"{0}\" < {1}";
            OrFormat = "({0} or {1})";
            OrFilterCollectionFilterFormat = "{0}";
            OrFilterCollectionPrefix = "(";
            OrFilterCollectionSuffix = ")";
            OrFilterCollectionOperator = " or ";
            NotFormat = "(NOT ({0}))";
            AndFormat = "({0} and {1})";
            AndFilterCollectionFilterFormat = "{0}";
            AndFilterCollectionPrefix = "(";
            AndFilterCollectionSuffix = ")";
            AndFilterCollectionOperator = " and ";
            IsNullFormat = "\"{0}\" IS NULL";
            // With this off, the base class is expected to emit each value through visit, so every
            // value becomes a bind parameter.
            UseValueFormat = false;

  	}
	#endregion


	#region FilterBase abstract member implementation
		/// <summary>
		/// See base class for API documentation.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public override string visit(ValueExp value)
		{
      // Each value gets the next 1-based slot, so the first value becomes parameter 1 and the
      // array grows by one element per visit.
      _pos++;
			if ( _parameters == null )
				_parameters = new OD.OracleParameter[_pos];
			else 
				Array.Resize(ref _parameters, _pos);

        try
        {
            // The parameter name must match the placeholder returned below, so the first value is
            // bound as "filterParam1" and referenced as ":filterParam1".
            _parameters[_pos - 1] = new OD.OracleParameter(string.Format("{0}{1}", filterParam, _pos),
              GetOracleDbType(value.SoType),
              GetOracleDbValue(value),
              ParameterDirection.Input);
        }
        catch (FormatException)
        {
          // A DateTime value that cannot be parsed (such as a "MinValue" date) ends up
          // with a format exception, so pass along the provided value, as is, as an nvarchar.
          if (value.SoType == Types.SoType.DateTime)
          {
            // The fallback binds the raw value as text, so Oracle receives the date string
            // unparsed in the same slot and with the same name.
            _parameters[_pos - 1] = new OD.OracleParameter(string.Format("{0}{1}", filterParam, _pos),
                OD.OracleDbType.NVarchar2,
                value.Value,
                ParameterDirection.Input);
          }
          else
          { throw; }
        }
      // The returned placeholder is what gets placed into the format strings, so the SQL refers to
      // the value only by name and never holds it literally.
      return string.Format("{0}{1}{2}", VariableMarker, filterParam, _pos);
		}
    #endregion

    #region Private Methods
    private object GetOracleDbValue(ValueExp input)
    {
      switch (input.SoType)
      {
          case Types.SoType.DateTime:
            // Parsing follows the current culture, and a string it cannot read raises the
            // FormatException handled in visit.
            return System.DateTime.Parse(input.Value.ToString());
      }

      return input.Value;
    }

    private OD.OracleDbType GetOracleDbType(Types.SoType soType)
    {
        switch (soType)
        {
            case Types.SoType.Number:
                 return OD.OracleDbType.Decimal;
            case Types.SoType.DateTime:
                return OD.OracleDbType.Date;
            default:
                // Any type other than Number or DateTime is bound as NVarchar2.
                return OD.OracleDbType.NVarchar2;
        }
   }
    #endregion
  }
}
