/*
 * Reads and writes application sitemaps, categories, actions, themes and action permissions. Each
 * public method opens its own SQL connection from the LocalSqlServer connection string, calls one
 * stored procedure with the given arguments, and turns the result into a string, Hashtable, bool
 * or XmlDocument. String IDs are parsed into Guid parameters, so a malformed ID fails before the
 * procedure runs. ApplicationInsert, CategoryInsert and the first ActionInsert overload then link
 * the new records through a DependancyClient, using IDs taken from the procedure's result. Each
 * public method apart from the empty constructor catches its exceptions, logs them through
 * Logging.WriteToLog and returns a default value, and VerifyUsersGroups rethrows to
 * ActionPermissionsUserVerification.
 */
using System;
using System.Web;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Collections;

using SourceCode.Security.UserRoleManager.Client;

using SourceCode.Dependancy.Client;

using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.WorkSpace.Web.ApplicationFramework
{
    /// <summary>
    /// Holds no per-call state, because its only field is the connection string. One instance can
    /// serve any sequence of calls, and no method needs another method to run first on the same
    /// instance.
    /// </summary>
    public class ApplicationFramework
    {
        /// <summary>
        /// Read once per instance from the LocalSqlServer entry in the connectionStrings
        /// configuration. If that entry is missing, the indexer returns null and ToString throws
        /// NullReferenceException during construction, outside every method's try block. Several
        /// methods read the same entry again directly instead of using this field.
        /// </summary>
        private string localConnectionString = ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString();

        #region Constructor

        public ApplicationFramework()
        {
        }

        #endregion

        #region Sitemap

        /// <summary>
        /// Returns the current users Application Sitemap
        /// </summary>
        /// <param name="UserID">The username eg. domain\administrator</param>
        /// <returns></returns>
        public string GetApplicationSiteMap(string UserID)
        {
            // Stays empty when the procedure returns no rows or any step fails, so the return
            // value alone cannot tell an empty result from an error.
            string retVal = "";
            try
            {
                using (SqlConnection conn = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("SitemapUserApplication", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        // @User receives the user name string exactly as passed, for example
                        // domain\administrator, with no trimming or case change.
                        comm.Parameters.AddWithValue("@User", UserID);

                        conn.Open();

                        using (SqlDataReader rdr = comm.ExecuteReader())
                        {
                            // Each row overwrites retVal, so only the first column of the last row
                            // is returned. If the procedure sends three rows, the value from the
                            // third row is the result.
                            while (rdr.Read())
                            {
                                // GetValue returns DBNull for a SQL NULL, and DBNull's ToString
                                // gives the empty string, so a NULL result also comes back as "".
                                retVal = rdr.GetValue(0).ToString();
                            }
                        }
                    }
                    // The using block's Dispose also closes the connection, so the connection is
                    // released even when an exception skips this Close call.
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                // Only ex.Message is written, without the stack trace. The method then returns
                // whatever retVal held when the exception occurred.
                Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "GetApplicationSitemap", ex.Message, Logging.LogType.Error);
            }

            return retVal;
        }

        /// <summary>
        /// Gets the sitemap for the default system user
        /// </summary>
        /// <returns></returns>
        public string GetApplicationDefaultSiteMap()
        {
            // Uses the same read pattern as GetApplicationSiteMap. The procedure takes no
            // parameters, so the result depends only on database state: the last row's first
            // column, or "" on no row, NULL or error.
            string retVal = "";
            try
            {
                using (SqlConnection conn = new SqlConnection(localConnectionString))
                {
                    // No user argument is sent, so every caller receives the same value for the
                    // same database state.
                    using (SqlCommand comm = new SqlCommand("SitemapDefaultUserApplication", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;

                        conn.Open();

                        using (SqlDataReader rdr = comm.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                retVal = rdr.GetValue(0).ToString();
                            }
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "GetApplicationSitemap", ex.Message, Logging.LogType.Error);
            }

            return retVal;
        }

        /// <summary>
        /// Gets the systems default sitemap not user based.
        /// </summary>
        /// <returns></returns>
        public string GetDefaultSiteMap()
        {
            // Follows the same pattern as the other sitemap readers: "" for no row, a NULL value
            // or a failure, and otherwise the last row's first column.
            string retVal = "";

            try
            {
                using (SqlConnection conn = new SqlConnection(localConnectionString))
                {
                    // SitemapSelectDefault is called with no parameters, so nothing about the
                    // caller affects the query.
                    using (SqlCommand comm = new SqlCommand("SitemapSelectDefault", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;

                        conn.Open();

                        using (SqlDataReader rdr = comm.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                retVal = rdr.GetValue(0).ToString();
                            }
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "GetDefaultSiteMap", ex.Message, Logging.LogType.Error);
            }

            return retVal;
        }

        /// <summary>
        /// Returns the Application Sitemap of the passed in owner
        /// </summary>
        /// <param name="OwnerID">The owner's username</param>
        /// <returns></returns>
        public string GetOwnerApplicationSiteMap(string OwnerID)
        {
            // Returns "" when the owner has no row or the call fails. Otherwise it returns the
            // first column of the last row the procedure sends.
            string retVal = "";
            try
            {
                using (SqlConnection conn = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("SitemapOwnerApplication", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        // @OwnerID is sent as the plain user name string. Application, category
                        // and action IDs elsewhere in this file are parsed into Guids instead.
                        comm.Parameters.AddWithValue("@OwnerID", OwnerID);

                        conn.Open();

                        using (SqlDataReader rdr = comm.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                retVal = rdr.GetValue(0).ToString();
                            }
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "GetDefaultSiteMap", ex.Message, Logging.LogType.Error);
            }

            return retVal;
        }

        #endregion

        #region Application

        /// <summary>
        /// Creates new application.
        /// </summary>
        public string ApplicationInsert(string ApplicationName, string UserId, string ApplicationDescription, string CreatedBy)
        {
            // "0" is the failure marker. It is returned unchanged when the procedure yields no row
            // or the insert fails, and the dependency step only runs when retVal differs from it.
            string retVal = "0";
            // Declared outside the try so the finally block can pass it to DisposeOfBaseApi. It
            // stays null when the insert yields "0" or throws before the dependency step.
            DependancyClient deCli = null;

            try
            {
                // Reads the connection string straight from configuration rather than the field.
                // Both resolve the same LocalSqlServer entry.
                using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString()))
                {
                    using (SqlCommand comm = new SqlCommand("ApplicationInsert", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        comm.Parameters.AddWithValue("@AppName", ApplicationName);
                        comm.Parameters.AddWithValue("@Description", ApplicationDescription);
                        comm.Parameters.AddWithValue("@UserId", UserId);
                        comm.Parameters.AddWithValue("@CreatedBy", CreatedBy);

                        conn.Open();

                        using (SqlDataReader rdr = comm.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                // The dependency code below needs this value to hold at least five
                                // IDs joined by underscores. For example, "a_b_c_d_e" gives App a,
                                // AppSiteMap b, AppCategory c, AppAction d and Page e.
                                retVal = rdr.GetValue(0).ToString();
                            }
                        }
                    }
                    conn.Close();
                }

                // Create Dependancy
                if(retVal != "0")
                {
                    // This separate try keeps dependency failures away from the outer catch. The
                    // inserted application stays in place, the error is logged under its own
                    // label, and retVal is still returned.
                    try
                    {
                        deCli = new DependancyClient();
                        // CreateConnection must run before Connection is used, and Open must
                        // follow with the string from ConnectionClass. All four CreateDependancy
                        // calls below share this one open connection.
                        deCli.CreateConnection();

                        // Open the connection for all dependent objects
                        deCli.Connection.Open(ConnectionClass.GetConnectionString());

                        // 1)Create the App to AppSiteMap Dependancy
                        // Create the properties of the From object
                        DependancyObject fromDObjAppSiteMap = new DependancyObject();
                        // Split('_') runs again for each part. If retVal has fewer than five
                        // parts, the first missing index throws IndexOutOfRangeException into the
                        // inner catch, and links already made are kept. For example, "a_b_c" links
                        // App to AppSiteMap and AppSiteMap to AppCategory, then fails at index 3.
                        fromDObjAppSiteMap.Id = retVal.Split('_')[0].ToString();
                        fromDObjAppSiteMap.Name = "App";
                        fromDObjAppSiteMap.ExtraData = "App";
                        // Every DependancyObject in this file gets Version "0" and an ExtraData
                        // equal to its Name.
                        fromDObjAppSiteMap.Version = "0";
                        // Each Name in this file is always paired with the same class GUID:
                        // AppSiteMap, AppCategory, AppAction and Page reuse these values in
                        // CategoryInsert and ActionInsert. Differing letter case between those
                        // copies does not matter, because Guid parsing ignores case.
                        fromDObjAppSiteMap.Class.Id = new System.Guid("070807C0-30F8-4291-BE33-14AA21D21237");

                        // Create the properties of the To object
                        DependancyObject toDObjAppSiteMap = new DependancyObject();
                        toDObjAppSiteMap.Id = retVal.Split('_')[1].ToString();
                        toDObjAppSiteMap.Name = "AppSiteMap";
                        toDObjAppSiteMap.ExtraData = "AppSiteMap";
                        toDObjAppSiteMap.Version = "0";
                        toDObjAppSiteMap.Class.Id = new System.Guid("9ae8fe8d-dc2e-4456-9af5-4e191148061d");

                        // call create dependancy and pass in from and to objects
                        deCli.CreateDependancy(fromDObjAppSiteMap, toDObjAppSiteMap);

                        // 2)Create the AppSiteMap to AppCategory
                        DependancyObject fromAppCategory = new DependancyObject();
                        // Despite its name, fromAppCategory is the target of the second link and
                        // the source of the third.
                        fromAppCategory.Id = retVal.Split('_')[2].ToString();
                        fromAppCategory.Name = "AppCategory";
                        fromAppCategory.ExtraData = "AppCategory";
                        fromAppCategory.Version = "0";
                        fromAppCategory.Class.Id = new System.Guid("64721f60-222a-496d-8228-c2fb05395899");

                        // call create dependancy and pass in from and to objects
                        deCli.CreateDependancy(toDObjAppSiteMap, fromAppCategory);

                        // 3)Create the AppCategory to AppAction
                        DependancyObject fromAppAction = new DependancyObject();
                        // Index 3 is the AppAction ID. This object ends the third link and starts
                        // the fourth.
                        fromAppAction.Id = retVal.Split('_')[3].ToString();
                        fromAppAction.Name = "AppAction";
                        fromAppAction.ExtraData = "AppAction";
                        fromAppAction.Version = "0";
                        fromAppAction.Class.Id = new System.Guid("0282d3d4-2a8b-4e12-97ba-6f00f6ac04f9");

                        // call create dependancy and pass in from and to objects
                        deCli.CreateDependancy(fromAppCategory, fromAppAction);

                        // 4)Create the AppAction to Page
                        DependancyObject toAppACtion = new DependancyObject();
                        // Despite its name, toAppACtion holds the Page ID from index 4, the last
                        // target in the chain.
                        toAppACtion.Id = retVal.Split('_')[4].ToString();
                        toAppACtion.Name = "Page";
                        toAppACtion.ExtraData = "Page";
                        toAppACtion.Version = "0";
                        toAppACtion.Class.Id = new System.Guid("a7610e34-ad8f-4a32-b6a6-9630a62caf3f");

                        // call create dependancy and pass in from and to objects
                        deCli.CreateDependancy(fromAppAction, toAppACtion);
                    }
                    catch (Exception ex)
                    {
                        // The separate "ApplicationInsert - Dependancy " label keeps link failures
                        // apart from insert failures logged by the outer catch.
                        Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "ApplicationInsert - Dependancy ", ex.Message, Logging.LogType.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when the insert itself fails, for example while connecting, running the
                // procedure or reading. retVal is then still "0" unless a row had already been
                // read.
                Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "ApplicationInsert", ex.Message, Logging.LogType.Error);
            }
            finally
            {
                // Runs on every path: when deCli was fully set up, when it was only partly set up,
                // and when it stayed null because the dependency step was skipped.
                ConnectionClass.DisposeOfBaseApi(deCli);
            }

            return retVal;
        }

        /// <summary>
        /// Updates existing application.
        /// </summary>
        public string ApplicationUpdate(string ApplicationID, string ApplicationName, string ApplicationDescription, string ModifiedBy)
        {
            // Returns the first column of the procedure's last row, or "0" when there is no row or
            // any step fails.
            string retVal = "0";

            try
            {
                using (SqlConnection conn = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("ApplicationUpdate", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        // new Guid throws FormatException for text that is not a GUID and
                        // ArgumentNullException for null. Either exception reaches the catch
                        // before the connection opens, and "0" is returned.
                        comm.Parameters.AddWithValue("@AppID", new Guid(ApplicationID));
                        comm.Parameters.AddWithValue("@Description", ApplicationDescription);
                        comm.Parameters.AddWithValue("@AppName", ApplicationName);
                        comm.Parameters.AddWithValue("@ModifiedBy", ModifiedBy);

                        conn.Open();

                        using (SqlDataReader rdr = comm.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                retVal = rdr.GetValue(0).ToString();
                            }
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "ApplicationUpdate", ex.Message, Logging.LogType.Error);
            }
            return retVal;
        }

        /// <summary>        
        /// Deletes existing application.
        /// </summary>
        public void ApplicationDelete(string ApplicationID, bool Deleted, string ModifiedBy)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("ApplicationDelete", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;

                        // A malformed ApplicationID fails here, before any database call. Since
                        // the method returns void, the failure is visible only in the log.
                        comm.Parameters.AddWithValue("@ID", new Guid(ApplicationID));
                        // The Deleted flag is passed through as a bit, whichever value it has.
                        comm.Parameters.AddWithValue("@Deleted", Deleted);
                        comm.Parameters.AddWithValue("@ModifiedBy", ModifiedBy);

                        conn.Open();
                        // The affected-row count is discarded, so the caller cannot learn whether
                        // any row matched.
                        comm.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "ApplicationDelete", ex.Message, Logging.LogType.Error);
            }
        }

        /// <summary>        
        /// Makes the application published visible for all users.
        /// </summary>
        public void ApplicationPublish(string ApplicationID, bool Published, string ApplicationOwnerID, string ModifiedBy)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("ApplicationPublish", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;

                        // Only the application ID is parsed into a Guid. The owner and modifier
                        // are sent as plain strings, and Published is passed through unchanged,
                        // true or false.
                        comm.Parameters.AddWithValue("@ApplicationID", new Guid(ApplicationID));
                        comm.Parameters.AddWithValue("@Published", Published);
                        comm.Parameters.AddWithValue("@OwnerID", ApplicationOwnerID);
                        comm.Parameters.AddWithValue("@ModifiedBy", ModifiedBy);

                        conn.Open();
                        // No result is read back. Success and failure look the same to the caller,
                        // apart from the log.
                        comm.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "ApplicationPublish", ex.Message, Logging.LogType.Error);
            }
        }

        /// <summary>        
        /// Selects a specific application from the column passed in.
        /// </summary>
        public Hashtable ApplicationSelectSpecific(string ApplicationID)
        {
            // Keys are column names and values are the raw GetValue objects, so SQL NULLs appear
            // as DBNull.Value rather than null. If the procedure returns no row, the table is
            // empty.
            Hashtable returnHashtable = new System.Collections.Hashtable();

            try
            {
                using (SqlConnection conn = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("ApplicationSelectSpecific", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;

                        comm.Parameters.AddWithValue("@ApplicationID", new Guid(ApplicationID));

                        conn.Open();
                        using (SqlDataReader rdr = comm.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                // Hashtable.Add throws ArgumentException on a repeated key. A
                                // second row, or two columns with the same name, therefore raises
                                // into the catch, and the returned table keeps the entries added
                                // before that point. One row with columns Name and Description
                                // gives exactly those two keys.
                                for (int i = 0; i < rdr.FieldCount; i++)
                                {
                                    returnHashtable.Add(rdr.GetName(i), rdr.GetValue(i));
                                }
                            }
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "ApplicationSelectSpecific", ex.Message, Logging.LogType.Error);
            }

            return returnHashtable;
        }

        #endregion

        #region Category

        /// <summary>
        /// Creates new category and assigns it to the site map passed in.
        /// </summary>
        public string CategoryInsert(string CategoryName, string SiteMapId)
        {
            // "0" means no result. It is the starting value and also replaces a "False" returned
            // by the procedure.
            string catId = "0";

            try
            {
                using (SqlConnection conn = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("CategoryInsert", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        comm.Parameters.AddWithValue("@Name", CategoryName);
                        // The sitemap ID is parsed here for the insert. The dependency below uses
                        // the original SiteMapId text instead.
                        comm.Parameters.AddWithValue("@SMID", new Guid(SiteMapId));
                        comm.Parameters.AddWithValue("@Description", CategoryName);
                        // @Description reuses the category name, and @DefaultAction is always 0
                        // from this method.
                        comm.Parameters.AddWithValue("@DefaultAction", 0);

                        conn.Open();
                        using (SqlDataReader rdr = comm.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                catId = rdr.GetValue(0).ToString();
                            }
                            // Checked once after the loop, against the last row's value. Exactly
                            // "False" becomes "0", and any other text is kept as read.
                            if (catId == "False") { catId = "0"; }
                        }
                    }
                    conn.Close();
                }

                // Create Dependancy
                DependancyClient deCli = null;
                // This inner try absorbs dependency errors, so the outer catch only sees failures
                // from the category insert.
                try
                {
                    // Unlike ApplicationInsert, the client is created and both objects are built
                    // before CreateConnection and Open. Both of those calls still run before
                    // CreateDependancy.
                    deCli = new DependancyClient();

                    /*dependancy1 :create SiteMap objects and object*/
                    // Create the properties of the From object
                    DependancyObject fromDObjSiteMap = new DependancyObject();
                    // The source side takes the caller's SiteMapId text as given, so its
                    // formatting passes through unchanged.
                    fromDObjSiteMap.Id = SiteMapId;
                    fromDObjSiteMap.Name = "AppSiteMap";
                    fromDObjSiteMap.ExtraData = "AppSiteMap";
                    fromDObjSiteMap.Version = "0";
                    fromDObjSiteMap.Class.Id = new System.Guid("9ae8fe8d-dc2e-4456-9af5-4e191148061d");

                    // Create the properties for the To object
                    DependancyObject toDObjSiteMap = new DependancyObject();
                    // Only the text before the first comma becomes the category ID. For example,
                    // "id1,extra" gives "id1", and a value without a comma is used whole.
                    toDObjSiteMap.Id = catId.Split(',')[0];
                    toDObjSiteMap.Name = "AppCategory";
                    toDObjSiteMap.ExtraData = "AppCategory";
                    toDObjSiteMap.Version = "0";
                    toDObjSiteMap.Class.Id = new System.Guid("64721f60-222a-496d-8228-c2fb05395899");

                    // Open the connection for all dependent objects
                    deCli.CreateConnection();
                    deCli.Connection.Open(ConnectionClass.GetConnectionString());

                    // call create dependancy and pass in from and to objects
                    deCli.CreateDependancy(fromDObjSiteMap, toDObjSiteMap);
                }
                catch (Exception ex)
                {
                    // Logged under the "CategoryInsert - Dependancy " label, and the category
                    // insert itself stays in place.
                    Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "CategoryInsert - Dependancy ", ex.Message, Logging.LogType.Error);
                }
                finally
                {
                    // Disposes the dependency client after success or failure of the linking step.
                    ConnectionClass.DisposeOfBaseApi(deCli);
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "CategoryInsert", ex.Message, Logging.LogType.Error);
            }
            // Returns the full value read from the procedure, including anything after a comma,
            // not just the part used as the dependency ID.
            return catId;
        }

        /// <summary> 
        /// Updates existing category.
        /// </summary>
        public string CategoryUpdate(string CategoryID, string SMID, string CategoryName)
        {
            // retVal only holds the procedure's answer for the check below. The method returns
            // CategoryID instead.
            string retVal = "0";
            try
            {
                using (SqlConnection conn = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("CategoryRename", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        comm.Parameters.AddWithValue("@CategoryID", new Guid(CategoryID));
                        comm.Parameters.AddWithValue("@SitemapID", new Guid(SMID));
                        comm.Parameters.AddWithValue("@Name", CategoryName);

                        conn.Open();
                        using (SqlDataReader rdr = comm.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                retVal = rdr.GetValue(0).ToString();
                            }
                            // When the last row's first column is exactly "False", CategoryID
                            // becomes "0". If there is no row, retVal stays "0" and CategoryID is
                            // returned unchanged.
                            if (retVal == "False") { CategoryID = "0"; }
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "CategoryUpdate", ex.Message, Logging.LogType.Error);
            }
            // After any exception, including a malformed CategoryID or SMID, the original
            // CategoryID text is returned.
            return CategoryID.ToString();
        }

        /// <summary>
        /// Deletes existing category.
        /// </summary>
        public string CategoryDelete(string CategoryID, string SMID)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString()))
                {
                    using (SqlCommand comm = new SqlCommand("CategoryActionSiteMapRemoveCategory", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        // Both IDs are parsed before the connection opens, so a malformed one
                        // stops the call before it reaches the database.
                        comm.Parameters.AddWithValue("@CategoryID", new Guid(CategoryID));
                        comm.Parameters.AddWithValue("@SitemapID", new Guid(SMID));

                        conn.Open();
                        comm.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "CategoryDelete", ex.Message, Logging.LogType.Error);
            }
            // Returns the CategoryID argument whether or not the removal ran. Failures show only
            // in the log.
            return CategoryID.ToString();
        }

        /// <summary>
        /// Changes the position of the passed in category.
        /// </summary>
        public string CategoryChangeOrder(int Position, string CategoryID, string SMID)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString()))
                {
                    using (SqlCommand comm = new SqlCommand("CategoryActionSiteMapUpdateCategoryOrder", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        // Position is passed through unchecked. Negative or large values go to the
                        // procedure as they are.
                        comm.Parameters.AddWithValue("@Position", Position);
                        comm.Parameters.AddWithValue("@CategoryID", new Guid(CategoryID));
                        comm.Parameters.AddWithValue("@SitemapID", new Guid(SMID));

                        conn.Open();
                        comm.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "CategoryChangeOrder", ex.Message, Logging.LogType.Error);
            }
            // Returns the input ID on success and on failure alike.
            return CategoryID.ToString();
        }

        /// <summary>
        /// Selects a category by ID passed in.
        /// </summary>
        public string CategorySelectByID(string CategoryID)
        {
            // Returns the first column of the last row, or "" when no row comes back or the call
            // fails.
            string retVal = "";
            try
            {
                using (SqlConnection conn = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("CategorySelectByID", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        comm.Parameters.AddWithValue("@CategoryID", new Guid(CategoryID));
                        conn.Open();
                        using (SqlDataReader rdr = comm.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                retVal = rdr.GetValue(0).ToString();
                            }
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "CategorySelectByID", ex.Message, Logging.LogType.Error);
            }
            return retVal;
        }

        #endregion

        #region Action

        /// <summary>
        /// Joins the first eight columns of the last row with "|", giving for example
        /// "a|b|c|d|e|f|g|h". A NULL column becomes an empty segment. A result with fewer than
        /// eight columns throws IndexOutOfRangeException into the catch, and no row leaves "".
        /// </summary>
        public string ActionSelectByID(string ActionID)
        {
            string retVal = "";
            try
            {
                using (SqlConnection conn = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("ActionSelectByID", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        comm.Parameters.AddWithValue("@ActionID", new Guid(ActionID));
                        conn.Open();

                        using (SqlDataReader rdr = comm.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                retVal = rdr.GetValue(0).ToString() + "|" + rdr.GetValue(1).ToString() + "|"
                                    + rdr.GetValue(2).ToString() + "|" + rdr.GetValue(3).ToString() + "|"
                                    + rdr.GetValue(4).ToString() + "|" + rdr.GetValue(5).ToString() + "|"
                                    + rdr.GetValue(6).ToString() + "|" + rdr.GetValue(7).ToString();
                            }
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "ActionSelectByID", ex.Message, Logging.LogType.Error);
            }
            return retVal;
        }

        /// <summary>
        /// Creates new action.
        /// </summary>
        public string ActionInsert(string ActName, string ActDesc, string ActUrl, string ActImg, string CatId, string SiteMapId, bool isBBPage, bool Custom, string UserID, string PageName, string CategoryURL)
        {
            // Becomes "first|second|third" from the procedure's last row. The dependency step
            // splits this on "|", using index 1 as the new action ID and index 2 as a page ID.
            string retVal = "";
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString()))
                {
                    using (SqlCommand comm = new SqlCommand("ActionInsert", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        comm.Parameters.AddWithValue("@Name", ActName);
                        comm.Parameters.AddWithValue("@Description", ActDesc);
                        comm.Parameters.AddWithValue("@Url", ActUrl);
                        comm.Parameters.AddWithValue("@ImgUrl", ActImg);
                        // CatId and SiteMapId must be valid GUID text. Otherwise the outer catch
                        // logs the error and "" is returned without any insert or link.
                        comm.Parameters.AddWithValue("@CatID", new Guid(CatId));
                        comm.Parameters.AddWithValue("@SMID", new Guid(SiteMapId));
                        comm.Parameters.AddWithValue("@BBPage", isBBPage);
                        comm.Parameters.AddWithValue("@UserID", UserID);
                        comm.Parameters.AddWithValue("@Custom", Custom);

                        // Optional parameters are sent only when non-empty, and otherwise left out
                        // of the call. A null PageName or CategoryURL throws
                        // NullReferenceException on Length, which the outer catch logs before the
                        // connection opens.
                        if (PageName.Length > 0) { comm.Parameters.AddWithValue("@PageName", PageName); }
                        if (CategoryURL.Length > 0) { comm.Parameters.AddWithValue("@CategoryURL", CategoryURL); }

                        conn.Open();
                        using (SqlDataReader rdr = comm.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                // GetValue returns DBNull rather than null for a SQL NULL, and
                                // DBNull's ToString is "". A NULL third column therefore becomes
                                // an empty third segment, which is what skips the second
                                // dependency below.
                                retVal = rdr.GetValue(0).ToString() + "|" + rdr.GetValue(1).ToString() + "|" + ((rdr.GetValue(2) != null) ? rdr.GetValue(2).ToString() : "");
                            }
                        }
                    }
                    conn.Close();
                }
                // Create Dependancy                
                DependancyClient deCli = null;
                try
                {
                    deCli = new DependancyClient();

                    /*dependancy1 :create Category objects and object*/
                    // Create the properties of the From object
                    DependancyObject fromDObjSiteMap = new DependancyObject();
                    // The source is the caller's CatId text, and the target is the new action ID
                    // taken from retVal.
                    fromDObjSiteMap.Id = CatId;
                    fromDObjSiteMap.Name = "AppCategory";
                    fromDObjSiteMap.ExtraData = "AppCategory";
                    fromDObjSiteMap.Version = "0";
                    fromDObjSiteMap.Class.Id = new System.Guid("64721f60-222a-496d-8228-c2fb05395899");

                    // Create the properties for the To object
                    DependancyObject toDObjSiteMap = new DependancyObject();
                    // If no row was read, retVal is "" and Split gives one element. Index 1 then
                    // throws IndexOutOfRangeException into the inner catch, and no link is made.
                    toDObjSiteMap.Id = retVal.Split('|')[1].ToString();
                    toDObjSiteMap.Name = "AppAction";
                    toDObjSiteMap.ExtraData = "AppAction";
                    toDObjSiteMap.Version = "0";
                    toDObjSiteMap.Class.Id = new System.Guid("0282D3D4-2A8B-4e12-97BA-6F00F6AC04F9");

                    // Open the connection for all dependent objects
                    deCli.CreateConnection();
                    deCli.Connection.Open(ConnectionClass.GetConnectionString());

                    // call create dependancy and pass in from and to objects
                    deCli.CreateDependancy(fromDObjSiteMap, toDObjSiteMap);

                    // A non-empty third segment means a page ID came back, so a second link from
                    // the action to that page is made. For example, "x|A1|P1" links CatId to A1
                    // and then A1 to P1, while "x|A1|" makes only the first link.
                    if (retVal.Split('|')[2].ToString() != "")
                    {
                        /*dependancy2 :Action*/
                        ConnectionClass.DisposeOfBaseApi(deCli);
                        // The first client is disposed, and a fresh one is created and opened for
                        // the second link. The finally below disposes whichever client deCli holds
                        // last.
                        deCli = new DependancyClient();

                        // Create the properties of the From object
                        fromDObjSiteMap = new DependancyObject();
                        fromDObjSiteMap.Id = retVal.Split('|')[1].ToString();
                        fromDObjSiteMap.Name = "AppAction";
                        fromDObjSiteMap.ExtraData = "AppAction";
                        fromDObjSiteMap.Version = "0";
                        fromDObjSiteMap.Class.Id = new System.Guid("0282D3D4-2A8B-4e12-97BA-6F00F6AC04F9");

                        // Create the properties for the To object
                        toDObjSiteMap = new DependancyObject();
                        toDObjSiteMap.Id = retVal.Split('|')[2].ToString();
                        toDObjSiteMap.Name = "Page";
                        toDObjSiteMap.ExtraData = "Page";
                        toDObjSiteMap.Version = "0";
                        toDObjSiteMap.Class.Id = new System.Guid("A7610E34-AD8F-4a32-B6A6-9630A62CAF3F");

                        // Open the connection for all dependent objects
                        deCli.CreateConnection();
                        deCli.Connection.Open(ConnectionClass.GetConnectionString());

                        // call create dependancy and pass in from and to objects
                        deCli.CreateDependancy(fromDObjSiteMap, toDObjSiteMap);
                    }
                }
                catch (Exception ex)
                {
                    // Dependency failures are logged under their own label and do not change
                    // retVal.
                    Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "ActionInsert - Dependancy ", ex.Message, Logging.LogType.Error);
                }
                finally
                {
                    ConnectionClass.DisposeOfBaseApi(deCli);
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "ActionInsert", ex.Message, Logging.LogType.Error);
            }
            // The pipe-joined result is returned even when linking failed. It is "" only when no
            // row was read or the insert step failed.
            return retVal;
        }

        public string ActionInsert(string ActName, string ActDesc, string ActUrl, string ActImg, string CatId, string SiteMapId, bool isBBPage, bool Custom, string UserID, string PageName, string PageID, string CategoryURL)
        {
            string retVal = "";
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString()))
                {
                    using (SqlCommand comm = new SqlCommand("ActionInsert", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        comm.Parameters.AddWithValue("@Name", ActName);
                        comm.Parameters.AddWithValue("@Description", ActDesc);
                        comm.Parameters.AddWithValue("@Url", ActUrl);
                        comm.Parameters.AddWithValue("@ImgUrl", ActImg);
                        comm.Parameters.AddWithValue("@CatID", new Guid(CatId));
                        comm.Parameters.AddWithValue("@SMID", new Guid(SiteMapId));
                        comm.Parameters.AddWithValue("@BBPage", isBBPage);
                        comm.Parameters.AddWithValue("@UserID", UserID);
                        comm.Parameters.AddWithValue("@Custom", Custom);

                        if (PageName.Length > 0) { comm.Parameters.AddWithValue("@PageName", PageName); }
                        if (PageID.Length > 0) { comm.Parameters.AddWithValue("@ExistingPageID", PageID); }
                        // Each optional parameter is added only when its text is non-empty, so
                        // empty strings are never sent for these three.
                        if (CategoryURL.Length > 0) { comm.Parameters.AddWithValue("@CategoryURL", CategoryURL); };

                        conn.Open();
                        using (SqlDataReader rdr = comm.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                // Only two columns are joined, so any further column from the
                                // procedure is ignored.
                                retVal = rdr.GetValue(0).ToString() + "|" + rdr.GetValue(1).ToString();
                            }
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "ActionInsert", ex.Message, Logging.LogType.Error);
            }
            return retVal;
        }

        /// <summary>
        /// Updates existing action.
        /// </summary>
        public string ActionUpdate(string ActName, string ActDesc, string ActUrl, string ActImg, string CatId, string SiteMapId, bool isBBPage, bool Custom, string ActionID, string PageID, string UserID, string PageName, string CategoryURL)
        {
            // Starts as "" and becomes ActionID once the reader opens, or a URL-plus-ID string for
            // BB pages. It stays "" if anything fails before ExecuteReader returns.
            string retVal = "";
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString()))
                {
                    using (SqlCommand comm = new SqlCommand("ActionUpdate", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        comm.Parameters.AddWithValue("@Name", ActName);
                        comm.Parameters.AddWithValue("@Description", ActDesc);
                        comm.Parameters.AddWithValue("@Url", ActUrl);
                        comm.Parameters.AddWithValue("@ImgUrl", ActImg);
                        comm.Parameters.AddWithValue("@CatID", new Guid(CatId));
                        comm.Parameters.AddWithValue("@SMID", new Guid(SiteMapId));
                        comm.Parameters.AddWithValue("@BBPage", isBBPage);
                        comm.Parameters.AddWithValue("@UserID", UserID);
                        comm.Parameters.AddWithValue("@Custom", Custom);
                        comm.Parameters.AddWithValue("@ActionID", new Guid(ActionID));

                        // An empty PageID is replaced with the empty GUID's text so the Guid
                        // constructor below accepts it. That replaced text also appears in the
                        // BB-page result.
                        if (PageID.Length == 0) { Guid g = new Guid(); g = Guid.Empty; PageID = g.ToString(); }
                        comm.Parameters.AddWithValue("@PageID", new Guid(PageID));

                        if (PageName.Length > 0) { comm.Parameters.AddWithValue("@PageName", PageName); }
                        if (CategoryURL.Length > 0) { comm.Parameters.AddWithValue("@CategoryURL", CategoryURL); }


                        conn.Open();
                        // The reader is opened only to run the procedure and is never read, so the
                        // return value does not depend on any result rows.
                        using (SqlDataReader rdr = comm.ExecuteReader())
                        {
                            retVal = ActionID.ToString();
                        }
                    }
                    conn.Close();
                }
                // For BB pages, the return value is rebuilt as URL?PageID=id|actionId. For
                // example, ActUrl "Page.aspx", an empty PageID and ActionID A1 give
                // "Page.aspx?PageID=00000000-0000-0000-0000-000000000000|A1". PageID is appended
                // as plain text.
                if (isBBPage == true)
                {
                    retVal = ActUrl + "?PageID=" + PageID + "|" + ActionID.ToString();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "ActionUpdate", ex.Message, Logging.LogType.Error);
            }
            return retVal;
        }

        /// <summary>
        /// Returns a record for the passed in action.
        /// </summary>
        public string ActionSelect(string UserID, string CategoryID)
        {
            // Returns "" when no rows come back or the call fails.
            string retVal = "";
            try
            {
                using (SqlConnection conn = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("ActionSelect", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        comm.Parameters.AddWithValue("@UserID", UserID);
                        comm.Parameters.AddWithValue("@CategoryID", new Guid(CategoryID));
                        conn.Open();

                        using (SqlDataReader rdr = comm.ExecuteReader())
                        {
                            // Each row is written as its column values, each followed by ":", and
                            // then "|" ends the row. Two rows (A1, Edit) and (A2, View) give
                            // "A1:Edit:|A2:View:|". Values containing ":" or "|" are not escaped,
                            // and NULL columns add empty text.
                            while (rdr.Read())
                            {
                                for (int i = 0; i < rdr.FieldCount; i++)
                                {
                                    retVal = retVal + rdr.GetValue(i) + ":";
                                }
                                retVal = retVal + "|";
                            }
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "ActionSelect", ex.Message, Logging.LogType.Error);
            }
            return retVal;
        }

        /// <summary>
        /// Removes the passed in action from the category and sitemap passed in. Only effects the link table not actions table.
        /// </summary>
        public string ActionRemove(string ActionID, string CategoryID, string SMID)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("CategoryActionSiteMapRemoveAction", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        comm.Parameters.AddWithValue("@CategoryID", new Guid(CategoryID));
                        comm.Parameters.AddWithValue("@SitemapID", new Guid(SMID));
                        // All three IDs are parsed before the connection opens, and any malformed
                        // one ends the call in the catch.
                        comm.Parameters.AddWithValue("@ActionID", new Guid(ActionID));

                        conn.Open();
                        comm.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "ActionRemove", ex.Message, Logging.LogType.Error);
            }
            // Returns the ActionID argument whether or not the removal ran.
            return ActionID.ToString();
        }

        /// <summary>
        /// Changes the position of the passed in action.
        /// </summary>
        public string ActionChangeOrder(int Position, string ActionID, string CategoryID, string SMID)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString()))
                {
                    using (SqlCommand comm = new SqlCommand("CategoryActionSiteMapUpdateActionOrder", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        // Position goes to the procedure unchecked, along with the three parsed
                        // IDs.
                        comm.Parameters.AddWithValue("@Position", Position);
                        comm.Parameters.AddWithValue("@CategoryID", new Guid(CategoryID));
                        comm.Parameters.AddWithValue("@SitemapID", new Guid(SMID));
                        comm.Parameters.AddWithValue("@ActionID", new Guid(ActionID));

                        conn.Open();
                        comm.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "ActionChangeOrder", ex.Message, Logging.LogType.Error);
            }
            // Returns the input ID on success and on failure alike. Failures appear only in the
            // log.
            return ActionID.ToString();
        }

        /// <summary>
        /// adds existing action to the passed in category and sitemap.
        /// </summary>
        public string ActionAddExisting(string ActionId, string CategoryID, string SMID)
        {
            string retVal = "";
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString()))
                {
                    using (SqlCommand comm = new SqlCommand("ActionSelectSingle", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        comm.Parameters.AddWithValue("@ActionID", new Guid(ActionId));
                        comm.Parameters.AddWithValue("@CategoryID", new Guid(CategoryID));
                        comm.Parameters.AddWithValue("@SMID", new Guid(SMID));

                        conn.Open();
                        // The reader is opened only to run the procedure and is never read.
                        using (SqlDataReader rdr = comm.ExecuteReader())
                        {
                            // Set only after ExecuteReader succeeds, so the caller gets ActionId
                            // on success and "" when parsing, connecting or the procedure failed.
                            retVal = ActionId.ToString();
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "ActionAddExisting", ex.Message, Logging.LogType.Error);
            }
            return retVal;
        }

        /// <summary>
        /// Moves an action from one category to another changing the position in the new category.
        /// </summary>
        public string ActionMoveBetweenCategories(string CategoryID, string ActionID, string SMID, string OldCategoryID)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString()))
                {
                    using (SqlCommand comm = new SqlCommand("CategoryActionSitemapMoveAction", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        comm.Parameters.AddWithValue("@CategoryID", new Guid(CategoryID));
                        comm.Parameters.AddWithValue("@ActionID", new Guid(ActionID));
                        comm.Parameters.AddWithValue("@SMID", new Guid(SMID));
                        comm.Parameters.AddWithValue("@OldCategoryID", new Guid(OldCategoryID));

                        conn.Open();
                        using (SqlDataReader rdr = comm.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                // ActionID is overwritten with the first column of each row. The
                                // method returns the last value the procedure sent, or the
                                // original argument if no row came back or the call failed.
                                ActionID = rdr.GetValue(0).ToString();
                            }
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "ActionMoveBetweenCategories", ex.Message, Logging.LogType.Error);
            }
            return ActionID.ToString();
        }

        /// <summary>
        /// Used at the registration procedure to assign users to the default sitemap and set this as a custom sitemap so it
        /// can be changed and seen by users.
        /// </summary>
        public void UsersSystemSitemap(string UserID)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("SitemapDefaultApplication", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        // The procedure receives only the user ID string, and nothing is read
                        // back.
                        comm.Parameters.AddWithValue("@UserID", UserID);

                        conn.Open();
                        // The affected-row count is discarded, and errors show only in the log.
                        comm.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Administration, "ApplicationFramework", "UsersSystemSitemap", ex.Message, Logging.LogType.Error);
            }
        }

        #endregion

        #region Theme

        public XmlDocument ThemeSelect()
        {
            // On failure, the document may have no root element, because the root is attached only
            // after every row is read. DocumentElement is then null for the caller.
            XmlDocument doc = new XmlDocument();
            XmlNode xmlNodeRow;
            XmlAttribute xmlAttr;
            try
            {
                // The root is created up front but attached to doc only after the loop.
                XmlNode parentNode = doc.CreateNode(XmlNodeType.Element, "Themes", "");

                using (SqlConnection conn = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("ThemeSelect", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;

                        conn.Open();
                        using (SqlDataReader rdr = comm.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                // Each row becomes one Theme element carrying only the first two
                                // columns. For example, columns Id and Title give <Theme Id="..."
                                // Title="..." />.
                                xmlNodeRow = doc.CreateNode(XmlNodeType.Element, "Theme", "");

                                // Attribute names come from the result's column names, so renaming
                                // a column in the procedure renames the attribute. A column name
                                // that is not a valid XML name throws XmlException into the catch.
                                xmlAttr = doc.CreateAttribute(rdr.GetName(0).ToString());
                                xmlAttr.Value = rdr.GetValue(0).ToString();
                                xmlNodeRow.Attributes.Append(xmlAttr);

                                xmlAttr = doc.CreateAttribute(rdr.GetName(1).ToString());
                                xmlAttr.Value = rdr.GetValue(1).ToString();
                                xmlNodeRow.Attributes.Append(xmlAttr);

                                parentNode.AppendChild(xmlNodeRow);
                            }
                            // Attached after the loop, so zero rows still produce <Themes />.
                            doc.AppendChild(parentNode);
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                // Theme and permission methods log under the Application category, while the
                // sitemap, application, category and action methods above use Administration.
                Logging.WriteToLog(Logging.CategoryType.Application, "ApplicationFramework", "ThemeSelect", ex.Message, Logging.LogType.Error);
            }
            return doc;
        }

        /// <summary>
        /// Creates a link to the theme the user has chosen.
        /// </summary>
        public string ThemeLink(string ApplicationID, string ThemeID, string Logo)
        {
            // retVal receives the affected-row count but is never used. The method returns "" on
            // success and on failure alike.
            int retVal;
            try
            {
                using (SqlConnection conn = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("ThemeLinkUpdate", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;

                        conn.Open();
                        {
                            // Adding parameters after Open works because SqlCommand only needs
                            // them in place when ExecuteNonQuery runs.
                            comm.Parameters.AddWithValue("@ApplicationID", new Guid(ApplicationID));
                            comm.Parameters.AddWithValue("@ThemeID", new Guid(ThemeID));
                            comm.Parameters.AddWithValue("@Logo", Logo);

                            retVal = comm.ExecuteNonQuery();
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Application, "ApplicationFramework", "ThemeLink", ex.Message, Logging.LogType.Error);
            }

            return "";
        }

        /// <summary>
        /// Removes the link to the theme so that the application is no longer applying this theme.
        /// </summary>
        public string ThemeUnlink(string ApplicationID)
        {
            int retVal;
            try
            {
                using (SqlConnection conn = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("ThemeLinkRemove", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;

                        conn.Open();
                        {
                            // A malformed ApplicationID throws here after the connection opened.
                            // The using blocks still close it before the catch logs the error.
                            comm.Parameters.AddWithValue("@ApplicationID", new Guid(ApplicationID));

                            retVal = comm.ExecuteNonQuery();
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Application, "ApplicationFramework", "ThemeUnlink", ex.Message, Logging.LogType.Error);
            }

            // Always returns "", so callers cannot tell from the result whether a link was
            // removed.
            return "";
        }

        /// <summary>
        /// Selects all the record that are linked to the application and theme passed in.
        /// If both are passed in a table output is made if one is an empty guid then the
        /// other is used to filter.
        /// </summary>
        public string ThemeLinkSelect(string ApplicationID, string ThemeID)
        {
            string retVal = "";

            try
            {
                // Any ID shorter than two characters, including "", is replaced with the empty
                // GUID text. Only the other ID then carries a real value into the query. A null ID
                // throws NullReferenceException here and is logged.
                if (ApplicationID.Length < 2) { ApplicationID = "00000000-0000-0000-0000-000000000000"; }
                if (ThemeID.Length < 2) { ThemeID = "00000000-0000-0000-0000-000000000000"; }

                using (SqlConnection conn = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("ThemeLinkSelect", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;

                        conn.Open();
                        comm.Parameters.AddWithValue("@ApplicationID", new Guid(ApplicationID));
                        comm.Parameters.AddWithValue("@ThemeID", new Guid(ThemeID));

                        using (SqlDataReader rdr = comm.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                // Unlike ActionSelect, no separator is written between rows. Two
                                // rows of two columns give "a:b:c:d:", so a caller must know the
                                // column count to split rows apart.
                                for (int i = 0; i < rdr.FieldCount; i++)
                                {
                                    retVal = retVal + rdr.GetValue(i) + ":";
                                }
                            }
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Application, "ApplicationFramework", "ThemeLinkSelect", ex.Message, Logging.LogType.Error);
            }
            return retVal;
        }

        #endregion

        #region Action Permissions

        /// <summary>
        /// Selects all the permissions for the specific action.
        /// </summary>
        public XmlDocument ActionPermissionsGet(string ActionID)
        {
            // Returns a document with an ActionPermissions root and one Permission element per
            // row. If an error occurs before the root is attached, the document is empty.
            XmlDocument doc = new XmlDocument();
            try
            {
                XmlNode xmlNodeRow;
                XmlAttribute xmlAttr;

                XmlNode parentNode = doc.CreateNode(XmlNodeType.Element, "ActionPermissions", "");

                using (SqlConnection conn = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("ActionPermissionsGet", conn))
                    {
                        comm.Parameters.AddWithValue("@ActionID", new Guid(ActionID));
                        comm.CommandType = CommandType.StoredProcedure;

                        conn.Open();
                        using (SqlDataReader rdr = comm.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                xmlNodeRow = doc.CreateNode(XmlNodeType.Element, "Permission", "");

                                // Each Permission gets three attributes, named after the first
                                // three columns.
                                xmlAttr = doc.CreateAttribute(rdr.GetName(0).ToString());
                                xmlAttr.Value = rdr.GetValue(0).ToString();
                                xmlNodeRow.Attributes.Append(xmlAttr);

                                xmlAttr = doc.CreateAttribute(rdr.GetName(1).ToString());
                                // Exactly "G" becomes "Group". Anything else, including "g", "U",
                                // empty or NULL, becomes "User".
                                if (rdr.GetValue(1).ToString() == "G")
                                {
                                    xmlAttr.Value = "Group";
                                }
                                else
                                {
                                    xmlAttr.Value = "User";
                                }
                                xmlNodeRow.Attributes.Append(xmlAttr);

                                xmlAttr = doc.CreateAttribute(rdr.GetName(2).ToString());
                                xmlAttr.Value = rdr.GetValue(2).ToString();
                                xmlNodeRow.Attributes.Append(xmlAttr);

                                parentNode.AppendChild(xmlNodeRow);
                            }
                            // Attached after the loop, so an action with no permissions yields an
                            // empty <ActionPermissions /> root.
                            doc.AppendChild(parentNode);
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Application, "ApplicationFramework", "ActionPermissionsGet", ex.Message, Logging.LogType.Error);
            }
            return doc;
        }

        /// <summary>
        /// Inserts the passed in action permission against the action.
        /// </summary>
        public void ActionPermissionsInsert(string ActionID, string UserID, string Username, string CollectiveName, string ApplicationID, string CategoryID)
        {
            // The affected-row count is stored but not used. The method returns void, so failures
            // reach only the log.
            int retVal;
            try
            {
                using (SqlConnection conn = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("ActionPermissionsInsert", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;

                        conn.Open();
                        {
                            comm.Parameters.AddWithValue("@ActionID", new Guid(ActionID));
                            comm.Parameters.AddWithValue("@UserID", UserID);
                            comm.Parameters.AddWithValue("@Username", Username);
                            // CollectiveName is passed as given, while the action, application and
                            // category IDs must be GUID text.
                            comm.Parameters.AddWithValue("@CollectiveName", CollectiveName);
                            comm.Parameters.AddWithValue("@ApplicationID", new Guid(ApplicationID));
                            comm.Parameters.AddWithValue("@CategoryID", new Guid(CategoryID));

                            retVal = comm.ExecuteNonQuery();
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Application, "ApplicationFramework", "ActionPermissionsInsert", ex.Message, Logging.LogType.Error);
            }
        }

        /// <summary>
        /// Removes the permsissions for the passed in action.
        /// </summary>
        public void ActionPermissionsDelete(string ActionID, string UserID, string Username, string CollectiveName, string ApplicationID)
        {
            // Takes the same values as ActionPermissionsInsert minus the category. The row count
            // is discarded.
            int retVal;
            try
            {
                using (SqlConnection conn = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("ActionPermissionsDelete", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;

                        conn.Open();
                        {
                            comm.Parameters.AddWithValue("@ActionID", new Guid(ActionID));
                            comm.Parameters.AddWithValue("@UserID", UserID);
                            comm.Parameters.AddWithValue("@Username", Username);
                            comm.Parameters.AddWithValue("@CollectiveName", CollectiveName);
                            comm.Parameters.AddWithValue("@ApplicationID", new Guid(ApplicationID));

                            retVal = comm.ExecuteNonQuery();
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Application, "ApplicationFramework", "ActionPermissionsDelete", ex.Message, Logging.LogType.Error);
            }
        }
        #endregion

        #region Security functions

        /// <summary>
        /// Verifies if the user is allowed to go to the Page and URL they are trying to set
        /// </summary>
        public bool ActionVerifyPermissions(string UserID, string PageID, string URL)
        {
            // Defaults to false, so no row, an unparseable value or an early error all deny
            // access.
            bool retVal = false;
            try
            {
                using (SqlConnection conn = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("ActionVerifyPermission", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;

                        conn.Open();
                        // An empty PageID becomes the empty GUID text so the Guid constructor
                        // accepts it. A null PageID throws NullReferenceException, is logged, and
                        // false is returned.
                        if (PageID.Length == 0) { PageID = "00000000-0000-0000-0000-000000000000"; }

                        comm.Parameters.AddWithValue("@UserID", UserID);
                        comm.Parameters.AddWithValue("@URL", URL);
                        comm.Parameters.AddWithValue("@PageID", new Guid(PageID));

                        using (SqlDataReader rdr = comm.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                // bool.Parse accepts "True" or "False" in any letter case. A SQL
                                // bit arrives as a Boolean whose ToString gives those words. An
                                // integer such as 1 gives "1", and NULL gives "", and both throw
                                // FormatException. Since each row assigns retVal before the next
                                // row is parsed, an earlier row's true survives a parse failure on
                                // a later row.
                                retVal = bool.Parse(rdr.GetValue(0).ToString());
                            }
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Application, "ApplicationFramework", "ActionVerifyPermissions", ex.Message, Logging.LogType.Error);
            }

            return retVal;
        }

        /// <summary>
        /// Synchronises the users groups with local groups if they have not been added allready.
        /// </summary>
        public void ActionPermissionsUserVerification(string UserID, string UserName, string securityLabel)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("ActionPermissionsUserVerification", conn))
                    {
                        // Groups are looked up before the connection opens. If VerifyUsersGroups
                        // throws, its exception is logged by this method's catch and the procedure
                        // is never called.
                        string strGroups = VerifyUsersGroups(UserName, securityLabel);
                        comm.CommandType = CommandType.StoredProcedure;

                        conn.Open();
                        comm.Parameters.AddWithValue("@UserID", UserID);
                        comm.Parameters.AddWithValue("@Username", UserName);
                        // Receives the quoted, comma-joined group list, such as
                        // 'SalesTeam','MarketingTeam', or "" when no groups were found.
                        comm.Parameters.AddWithValue("@CollectiveName", strGroups);

                        // The affected-row count is discarded. The caller gets no result from this
                        // void method.
                        int retVal = comm.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Application, "ApplicationFramework", "ActionPermissionsUserVerification", ex.Message, Logging.LogType.Error);
            }
        }

        /// <summary>
        /// Gets all the users groups that have been synchronised so that the user is verified.
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        private string VerifyUsersGroups(string userName, string securityLabel)
        {
            // Builds the list of the user's group names returned by FindGroups. Failures are
            // rethrown to the caller instead of being logged here.
            string groups = "";

            UserRoleManagerServer urm = null;
            // Fetched before the try, so an exception here propagates directly without passing
            // through the catch or finally below.
            string connectionString = ConnectionClass.GetConnectionString();

            try
            {

                urm = new UserRoleManagerServer();
                // As with DependancyClient, CreateConnection must precede Connection.Open.
                urm.CreateConnection();

                urm.Connection.Open(connectionString);

                System.Collections.Generic.Dictionary<string, object> attributes = new System.Collections.Generic.Dictionary<string, object>();

                // Five attribute names with null values are passed to FindGroups alongside the
                // user name.
                attributes.Add("Name", null);
                attributes.Add("Email", null);
                attributes.Add("Description", null);
                attributes.Add("SipAccount", null);
                attributes.Add("Manager", null);

                // TrimEnd(':') drops every trailing colon, so "Label:" and "Label::" both become
                // "Label". A label without a trailing colon is passed unchanged.
                SourceCode.Hosting.Server.Interfaces.IGroupCollection gc = urm.FindGroups(userName, attributes, securityLabel.TrimEnd(':'));

                foreach (SourceCode.Hosting.Server.Interfaces.IGroup g in gc)
                {
                    // Each group name is wrapped in single quotes and followed by a comma. Names
                    // are not escaped, so a quote inside a name is copied into the list as it is.
                    groups += "'" + g.GroupName + "',";
                }

                // TrimEnd(',') removes the final comma, so groups A and B give 'A','B', and no
                // groups give "". The finally block still runs after this return.
                return groups.TrimEnd(',');  //this will be a string like 'SalesTeam','MarketingTeam'

            }

            catch (Exception exp)
            {
                // Rethrows to ActionPermissionsUserVerification, which logs the error and skips
                // its procedure call.
                throw exp;
            }

            finally
            {
                // Runs after the return and after the rethrow. urm may be null here if its
                // constructor failed.
                ConnectionClass.DisposeOfBaseApi(urm);
            }
        }

        #endregion
    }
}
