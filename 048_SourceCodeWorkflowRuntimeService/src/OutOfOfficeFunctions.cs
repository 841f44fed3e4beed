/*
 * Lets the signed-in user set or read his own out-of-office forwarding record. The record is
 * stored in the SQL Server database named by the "OOODB" app setting and reached through the
 * stored procedures K2_OutOfficeSetUser and K2_OutOfficeGetUser. Both methods strip an optional
 * prefix up to a colon from the user name and compare the rest with the current thread principal,
 * throwing before any database work on a mismatch. They then revert to the process identity for
 * the database call and undo that in finally. Database errors are swallowed rather than thrown.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Configuration;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Security;

namespace SourceCode.Workflow.RuntimeServices.Functions
{
    public class OutOfOfficeFunctions
    {
        /// <summary>
        /// Sets the out of office for a specified user.
        /// </summary>
        /// <param name="User">The user.</param>
        /// <param name="ForwardUser">The forward user.</param>
        /// <param name="Out">if set to <c>true</c> [out].</param>
        /// <param name="ReturnItems">if set to <c>true</c> [return items].</param>
        /// <param name="ForwardCurrentItems">if set to <c>true</c> [forward current items].</param>
        /// <returns></returns>
        public static bool SetOutOfOfficeForUser(string User,
            string ForwardUser,
            bool Out,
            bool ReturnItems,
            bool ForwardCurrentItems)
        {
            // Determine the name of the user
            string LocalUserName = string.Empty;

            if (User.IndexOf(":") != -1)
            {
                // Example: "i:DOMAIN\bob" gives "DOMAIN\bob". With several colons only the second
                // piece is kept, so "a:b:c" gives "b".
                LocalUserName = User.Split(':')[1];
            }
            else
            {
                LocalUserName = User;
            }

            // The user can set only his user account for out of office
            if (LocalUserName.ToUpper() != Thread.CurrentPrincipal.Identity.Name.ToUpper())
            {
                // The stripped name is compared with the principal's full name, ignoring case, so
                // a caller can act only on his own record. Both names must therefore carry the
                // same domain part.
                throw new System.UnauthorizedAccessException(
                    "The User: " + System.Threading.Thread.CurrentPrincipal.Identity.Name + ", does not have the required permissions to configure out of office for User: " + LocalUserName);
            }

            // Impersonating IntPtr.Zero reverts to the process identity, so the database is
            // reached with that account. The context is undone in finally, after the connection is
            // closed.
            WindowsImpersonationContext ctx = System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero);
            SqlConnection cn = null;

            try
            {
                cn = new SqlConnection(ConfigurationSettings.AppSettings["OOODB"]);
                SqlCommand cmd = new SqlCommand("K2_OutOfficeSetUser", cn);

                SqlParameter parameterUser = new SqlParameter("@User", SqlDbType.NVarChar, 128);
                SqlParameter parameterOutFrom = new SqlParameter("@ForwardUser", SqlDbType.NVarChar, 128);
                SqlParameter parameterOutTo = new SqlParameter("@Out", SqlDbType.Bit);
                SqlParameter parameterReturnItems = new SqlParameter("@Return", SqlDbType.Bit);
                SqlParameter parameterForwardCurrentItems = new SqlParameter("@FwdCurrentItems", SqlDbType.Bit);

                cn.Open();
                cmd.CommandType = CommandType.StoredProcedure;

                // The original name, prefix included, is sent to the procedure, not the stripped
                // LocalUserName.
                parameterUser.Value = User;
                parameterOutFrom.Value = ForwardUser;
                parameterOutTo.Value = Out;
                parameterReturnItems.Value = ReturnItems;
                parameterForwardCurrentItems.Value = ForwardCurrentItems;

                cmd.Parameters.Add(parameterUser);
                cmd.Parameters.Add(parameterOutFrom);
                cmd.Parameters.Add(parameterOutTo);
                cmd.Parameters.Add(parameterReturnItems);
                cmd.Parameters.Add(parameterForwardCurrentItems);

                cmd.ExecuteNonQuery();
            }
            catch
            {
                // Any failure, from reading the setting to running the procedure, gives false. The
                // finally block still runs before the return.
                return false;
            }
            finally
            {
                // If the SqlConnection constructor itself threw, cn is still null here and there
                // is nothing to close.
                if (cn != null)
                {
                    cn.Close();
                    cn.Dispose();
                    cn = null;
                }
                ctx.Undo();
            }

            // True means ExecuteNonQuery finished without an exception; the affected row count is
            // not checked.
            return true;
        }

        /// <summary>
        /// Retrieves the out of office to forward and share configuration for a specified user.
        /// </summary>
        /// <param name="User">The user.</param>
        /// <returns>xml document.</returns>
        public static string GetOutOfOfficeForUser(string User)
        {
            // Determine the name of the user
            string LocalUserName = string.Empty;

            if (User.IndexOf(":") != -1)
            {
                LocalUserName = User.Split(':')[1];
            }
            else
            {
                LocalUserName = User;
            }

            // The user can set only his user account for out of office
            if (LocalUserName.ToUpper() != Thread.CurrentPrincipal.Identity.Name.ToUpper())
            {
                throw new System.UnauthorizedAccessException("The User: " + Thread.CurrentPrincipal.Identity.Name + ", does not have the required permissions to configure out of office for User: " + LocalUserName);
            }

            WindowsImpersonationContext ctx = System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero);

            SqlConnection cn = null;
            SqlDataReader rdr = null;

            XmlDocument resultXml = new XmlDocument();
            // The root User element exists from the start, so when there are no rows or an early
            // failure, the caller gets the declaration with an empty root.
            string xmlDoc = "<?xml version=\"1.0\"?><User></User>";
            resultXml.LoadXml(xmlDoc);
            try
            {
                cn = new SqlConnection(ConfigurationSettings.AppSettings["OOODB"]);
                SqlCommand cmd = new SqlCommand("K2_OutOfficeGetUser", cn);

                SqlParameter parameterUser = new SqlParameter("@User", SqlDbType.NVarChar, 128);

                cn.Open();
                cmd.CommandType = CommandType.StoredProcedure;

                parameterUser.Value = User;
                cmd.Parameters.Add(parameterUser);

                rdr = cmd.ExecuteReader();

                while (rdr.Read())
                {
                    // Every row appends five child elements to the single root, in column order 0
                    // to 4. Two rows therefore give two runs of User, ForwardUser, Out,
                    // ReturnItems and ForwardCurrentItems under the same root, not two separate
                    // records.
                    XmlNode rootNode = resultXml.SelectSingleNode("User");
                    XmlNode NewNode = resultXml.CreateElement("User");
                    // ToString turns a database null into empty text, and a bit column read as a
                    // Boolean into "True" or "False".
                    NewNode.InnerText = rdr.GetValue(0).ToString();
                    rootNode.AppendChild(NewNode);

                    NewNode = resultXml.CreateElement("ForwardUser");
                    NewNode.InnerText = rdr.GetValue(1).ToString();
                    rootNode.AppendChild(NewNode);

                    NewNode = resultXml.CreateElement("Out");
                    NewNode.InnerText = rdr.GetValue(2).ToString();
                    rootNode.AppendChild(NewNode);

                    NewNode = resultXml.CreateElement("ReturnItems");
                    NewNode.InnerText = rdr.GetValue(3).ToString();
                    rootNode.AppendChild(NewNode);

                    NewNode = resultXml.CreateElement("ForwardCurrentItems");
                    NewNode.InnerText = rdr.GetValue(4).ToString();
                    rootNode.AppendChild(NewNode);

                }
            }
            catch
            {
                // Errors are swallowed: the XML built so far, possibly with some rows, is returned
                // after finally has closed the connection and undone the impersonation.
                return resultXml.OuterXml;
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                    cn.Dispose();
                    cn = null;
                }
                ctx.Undo();
            }

            return resultXml.OuterXml;
        }
    }
}
