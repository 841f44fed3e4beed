/*
 * Describes a SQL column type through its type, length, precision and an encryption flag, and
 * renders it as SQL type text such as NVARCHAR(50). ResolvedType builds the text on first read and
 * caches it. Each setter of SqlType, MaxLength or Precision empties the cache, so the next read
 * rebuilds it. Encrypted never touches the cache.
 */
using System;
using System.Data;

namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess
{
    class PolicyObjectFieldType
    {
        SqlDbType _SqlType;
        int _MaxLength;
        int _Precision;

        public SqlDbType SqlType
        {
            get { return _SqlType; }
            set {
                _ResolvedType = String.Empty;
                _SqlType = value; }
        }

        public int MaxLength
        {
            get { return _MaxLength; }
            set {
                _ResolvedType = String.Empty;
                _MaxLength = value; }
        }

        public int Precision
        {
            get { return _Precision; }
            set {
                _ResolvedType = String.Empty;
                _Precision = value;
            }
        }

        public bool Encrypted { get; set; }

        /// <summary>
        /// An empty value marks the text as not yet built.
        /// </summary>
        string _ResolvedType = String.Empty;
        public string ResolvedType
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_ResolvedType))
                {
                    switch (SqlType)
                    {
                        case SqlDbType.Decimal:
                            // Precision goes into the second slot beside a fixed 18, so Precision
                            // 4 gives DECIMAL(18, 4).
                            _ResolvedType = SqlType.ToString().ToUpperInvariant() + "(18, " + Precision + ")";
                            break;
                        case SqlDbType.NChar:
                        case SqlDbType.NVarChar:
                            // MaxLength 50 with NVarChar gives NVARCHAR(50).
                            _ResolvedType = SqlType.ToString().ToUpperInvariant() + "(" + MaxLength + ")";
                            break;
                        case SqlDbType.Time:
                            // Precision 7 gives TIME(7).
                            _ResolvedType = SqlType.ToString().ToUpperInvariant() + "(" + Precision + ")";
                            break;
                        default:
                            // Int gives INT. VarChar and Char fall here too, so they get no
                            // length.
                            _ResolvedType = SqlType.ToString().ToUpperInvariant();
                            break;
                    }
                }

                return _ResolvedType;
            }
        }

        public override string ToString()
        {
            return ResolvedType;
        }
    }
}
