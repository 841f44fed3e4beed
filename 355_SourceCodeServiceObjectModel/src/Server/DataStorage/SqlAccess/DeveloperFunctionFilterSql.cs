/*
 * Manages developer function filter rows for a host: a filter type and a set of name fields, plus
 * description and audit fields. Insert, Update and Delete hand named SqlParameter objects and the
 * caller's connection and transaction to DatabaseUtility. The transaction defaults to null when
 * omitted. Reads are offered only by host ID, as a SqlDataReader the caller indexes with the
 * ordinal constants and must dispose.
 */
using System;
using System.Data.SqlClient;

namespace SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess
{
    #region DeveloperFunctionFilterSql

    public sealed class DeveloperFunctionFilterSql
    {
        // private constructor
        private DeveloperFunctionFilterSql()
        {
        }

        // column indexes
        public const int ID = 0;
        public const int HostID = 1;
        /// <summary>
        /// Filtertype through Variant share their names with parameters of Insert and Update;
        /// inside those methods the parameters hide these constants.
        /// </summary>
        public const int Filtertype = 2;
        public const int Filtername = 3;
        public const int Functionname = 4;
        public const int Groupname = 5;
        public const int Workspace = 6;
        public const int Variant = 7;
        public const int Description = 8;
        public const int LastModifiedBy = 9;
        public const int ChangeDate = 10;

        // static methods
        public static int Insert(
            int hostID, 
			int Filtertype, 
			string Filtername, 
			string Functionname, 
			string Groupname, 
			string Workspace, 
			string Variant, 
			string description, 
			string lastModifiedBy, 
			DateTime changeDate, 
			SqlConnection connection, 
			SqlTransaction transaction = null)
        {
            // Filtertype here is the int parameter, not the constant 2. Renaming the parameter
            // without renaming its uses would send the column ordinal instead. The scalar result
            // passes through Convert.ToInt32, so a null gives 0 and a DBNull throws.
            return Convert.ToInt32(
                DatabaseUtility.ExecuteScalar(
                    connection, transaction, "DeveloperFunctionFilterInsert",
                    new SqlParameter("@HostID", hostID),
					new SqlParameter("@Filtertype", Filtertype),
					new SqlParameter("@Filtername", Filtername),
					new SqlParameter("@Functionname", Functionname),
					new SqlParameter("@Groupname", Groupname),
					new SqlParameter("@Workspace", Workspace),
					new SqlParameter("@Variant", Variant),
					new SqlParameter("@Description", description),
					new SqlParameter("@LastModifiedBy", lastModifiedBy),
					new SqlParameter("@ChangeDate", changeDate)));
        }

        /// <summary>
        /// Five string arguments in a row, Filtername to Variant, followed by description and
        /// lastModifiedBy. Swapping any two of them at a call site compiles silently and stores
        /// values in the wrong columns.
        /// </summary>
        public static void Update(
			int iD, 
			int hostID, 
			int Filtertype, 
			string Filtername, 
			string Functionname, 
			string Groupname, 
			string Workspace, 
			string Variant, 
			string description, 
			string lastModifiedBy, 
			DateTime changeDate, 
			SqlConnection connection, 
			SqlTransaction transaction = null)
        {
            DatabaseUtility.ExecuteNonQuery(
                connection, transaction, "DeveloperFunctionFilterUpdate",
                new SqlParameter("@ID", iD),
				new SqlParameter("@HostID", hostID),
				new SqlParameter("@Filtertype", Filtertype),
				new SqlParameter("@Filtername", Filtername),
				new SqlParameter("@Functionname", Functionname),
				new SqlParameter("@Groupname", Groupname),
				new SqlParameter("@Workspace", Workspace),
				new SqlParameter("@Variant", Variant),
				new SqlParameter("@Description", description),
				new SqlParameter("@LastModifiedBy", lastModifiedBy),
				new SqlParameter("@ChangeDate", changeDate));
        }

        public static void Delete(
			int iD, 
			SqlConnection connection, 
			SqlTransaction transaction = null)
        {
            // Deletes a single filter by ID; the method returns nothing about affected rows.
            DatabaseUtility.ExecuteNonQuery(
                connection, transaction, "DeveloperFunctionFilterDelete",
                new SqlParameter("@ID", iD));
        }

        public static SqlDataReader SelectByHostID(
			int hostID, 
			SqlConnection connection, 
			SqlTransaction transaction = null)
        {
            // The only read form, so fetching one filter means walking every row for its host. The
            // caller must dispose the reader.
            return DatabaseUtility.ExecuteReader(
                connection, transaction, "DeveloperFunctionFilterSelectByHostID",
                new SqlParameter("@HostID", hostID));
        }
    }
    #endregion
}  
