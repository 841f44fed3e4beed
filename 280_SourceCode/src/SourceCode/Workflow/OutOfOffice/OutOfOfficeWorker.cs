/*
 * Serves out-of-office and worklist-sharing requests arriving on a client connection. Each public
 * method reads its arguments in order from client_arch and calls the OutOfOfficeSql singleton. It
 * then writes a true success flag and any result into result_arch and finishes with Send. Any
 * exception goes instead to SendException, which answers the client with an error text and reports
 * the exception on the server. Methods that change sharing or work types then call K2Async.Check.
 * The save paths write the returned ids back onto the objects and pass comma-separated lists of
 * kept ids to RemoveOrphans.
 */
using System;
using System.Runtime.InteropServices;
using SourceCode.KO;
using SourceCode.Workflow.Client;
using Destination = SourceCode.Workflow.Client.Destination;
using SourceCode.Workflow.Runtime;

namespace SourceCode.Workflow.OutOfOffice
{
    /// <summary>
    /// result_arch is created once in the constructor and never replaced, and the request methods
    /// only ever append to it.
    /// </summary>
    internal class OutOfOfficeWorker : IDisposable
    {
        private ClientConnection client_conn;
        private ArchiveX client_arch;
        private ArchiveX result_arch;

        /// <summary>
        /// The connection arrives as object and is cast to ClientConnection, so any other type
        /// fails here with InvalidCastException. The reply archive starts with the connection's
        /// version, so every reply built by Send begins with it.
        /// </summary>
        public OutOfOfficeWorker(object client_connection, ArchiveX client_archive)
        {
            client_conn = (ClientConnection)client_connection;
            client_arch = client_archive;

            result_arch = new ArchiveX();
            result_arch.AddVersion(client_conn.m_Version);
        }

        private void ReleaseResultArchive()
        {
            if (result_arch != null)
                result_arch.Dispose();
        }

        /// <summary>
        /// Request: a name string. Reply: true followed by the status string from OutOfOfficeSql.
        /// </summary>
        public void GetActionerStatus()
        {
            string method_name = "OutOfOfficeWorker::GetActionerStatus";

            try
            {
                string fqn = client_arch.GetString();
                string sharing = OutOfOfficeSql.Instance().GetActionerStatus(fqn);

                result_arch.AddBool(true);
                result_arch.AddString(sharing);

                Send();
            }
            catch (Exception exception)
            {
                SendException(exception, method_name);
            }
        }

        public void SetActionerStatus()
        {
            string method_name = "OutOfOfficeWorker::SetActionerStatus";

            try
            {
                string fqn = client_arch.GetString();
                // Read after the name, matching the order the client writes: a string, then an
                // Int16.
                short status = client_arch.GetInt16();

                OutOfOfficeSql.Instance().SetActionerStatus(fqn, status);

                // Only a positive status triggers K2Async.Check from the current time; zero or
                // negative skips it. SharingStatusChangedEvent is raised for every status.
                if (status > 0)
                    K2Async.Check(DateTime.Now);

                SourceCode.KO.Eventing.WorkListSharingEvents.SharingStatusChangedEvent(fqn, status);

                result_arch.AddBool(true);

                Send();
            }
            catch (Exception exception)
            {
                SendException(exception, method_name);
            }
        }

        public void DeleteActionerShareSettings()
        {
            string method_name = "OutOfOfficeWorker::DeleteActionerShareSettings";

            try
            {
                string fqn = client_arch.GetString();

                OutOfOfficeSql.Instance().DeleteShareSettings(fqn);

                result_arch.AddBool(true);

                Send();
            }
            catch (Exception exception)
            {
                SendException(exception, method_name);
            }
        }

        public void UpdateWorkType()
        {
            string method_name = "OutOfOfficeWorker::UpdateWorkType";

            try
            {
                WorkType work_type = new WorkType();
                string fqn = client_arch.GetString();


                // Load reads the rest of the request after the name into the work type.
                work_type.Load(client_arch);
                // The returned id is stored on the work type. It is then cast to int for the share
                // and exception rows below, and goes back to the client in the reply.
                work_type.m_ID = (ValueType)OutOfOfficeSql.Instance().UpdateWorkType(fqn, work_type, null);

                // Each id list is seeded with "0," so it is never empty. With no destinations it
                // ends as "0"; with destination ids 5 and 7 it becomes "0,5,7," and
                // TrimTrailingComma turns it into "0,5,7".
                System.Text.StringBuilder destinations = new System.Text.StringBuilder("0,");
                System.Text.StringBuilder exceptions = new System.Text.StringBuilder("0,");
                System.Text.StringBuilder exception_destinations = new System.Text.StringBuilder("0,");

                //Save WorkTypeShares
                foreach (Destination destination in work_type.Destinations)
                {
                    ValueType id = (ValueType)OutOfOfficeSql.Instance().UpdateWorkTypeShare((int)work_type.m_ID, destination);

                    // Writing the id back lets the reply carry the stored id of each destination,
                    // including new ones.
                    destination.m_ID = id;
                    destinations.Append(id).Append(",");
                }

                //Save WorkTypeExceptions
                foreach (WorkTypeException exception in work_type.WorkTypeExceptions)
                {
                    ValueType id = (ValueType)OutOfOfficeSql.Instance().UpdateWorkTypeException((int)work_type.m_ID, exception);

                    exception.m_ID = id;
                    exceptions.Append(id).Append(",");

                    // Exception destinations are saved under the exception's new id, so the
                    // exception row has to be saved first.
                    foreach (Destination destination in exception.Destinations)
                    {
                        ValueType id2 = (ValueType)OutOfOfficeSql.Instance().UpdateWorkTypeExceptionShare((int)exception.m_ID, destination);

                        destination.m_ID = id2;
                        exception_destinations.Append(id2).Append(",");
                    }
                }

                // Runs after all saves, so the three lists name every row this request kept.
                // UpdateInstances and the async check follow in that order.
                OutOfOfficeSql.Instance().RemoveOrphans((int)work_type.m_ID, TrimTrailingComma(destinations).ToString(), TrimTrailingComma(exceptions).ToString(), TrimTrailingComma(exception_destinations).ToString());
                OutOfOfficeSql.Instance().UpdateInstances((int)work_type.m_ID);

                K2Async.Check(DateTime.Now);

                result_arch.AddBool(true);
                // The saved work type, with all its ids filled in, follows the success flag.
                work_type.Save(result_arch);

                Send();
            }
            catch (Exception exception)
            {
                SendException(exception, method_name);
            }
        }

        public void DeleteWorkType()
        {
            string method_name = "OutOfOfficeWorker::DeleteWorkType";

            try
            {
                int work_type_id;

                // The name is read only to step past it in the archive; the delete uses the id
                // alone.
                string fqn = client_arch.GetString();
                work_type_id = client_arch.GetInt32();

                OutOfOfficeSql.Instance().DeleteWorkType(work_type_id);
                K2Async.Check(DateTime.Now);

                result_arch.AddBool(true);

                Send();
            }
            catch (Exception exception)
            {
                SendException(exception, method_name);
            }
        }

        public void GetWorkTypes()
        {
            string method_name = "OutOfOfficeWorker::GetWorkTypes";

            try
            {
                string fqn = client_arch.GetString();
                WorkTypes work_types = new WorkTypes();

                // Get any related WorkTypes for this user
                foreach (WorkType work_type in OutOfOfficeSql.Instance().GetWorkTypes(fqn, 0))
                {
                    // Exceptions are fetched with one call per work type and attached to it before
                    // the whole list is written.
                    work_types.Add(work_type);

                    // Get any WorkTypeExceptions for this WorkType
                    foreach (WorkTypeException exception in OutOfOfficeSql.Instance().GetWorkTypeExceptions((int)work_type.ID))
                    {
                        work_type.WorkTypeExceptions.Add(exception);
                    }
                }

                // No leading success flag is written here; the reply holds the serialized list
                // directly after the version.
                work_types.Save(result_arch);

                Send();
            }
            catch (Exception exception)
            {
                SendException(exception, method_name);
            }
        }

        public void ShareWorkList()
        {
            string method_name = "OutOfOfficeWorker::ShareWorkList";

            try
            {
                // The share is saved first so its id can be passed to UpdateWorkType for each of
                // its work types, which are stored under the share's m_UserName.
                WorklistShare worklist_share = new WorklistShare();

                worklist_share.Load(client_arch);

                worklist_share.m_ID = (ValueType)OutOfOfficeSql.Instance().UpdateWorklistShare(worklist_share);

                // Save any WorkTypes
                foreach (WorkType work_type in worklist_share.WorkTypes)
                {
                    // The id lists are rebuilt for each work type, so RemoveOrphans sees only that
                    // work type's rows.
                    System.Text.StringBuilder destinations = new System.Text.StringBuilder("0,");
                    System.Text.StringBuilder exceptions = new System.Text.StringBuilder("0,");
                    System.Text.StringBuilder exception_destinations = new System.Text.StringBuilder("0,");

                    ValueType work_type_id = (ValueType)OutOfOfficeSql.Instance().UpdateWorkType(worklist_share.m_UserName, work_type, worklist_share.m_ID);
                    work_type.m_ID = work_type_id;

                    // Save any WorkTypeDestinations
                    foreach (Destination destination in work_type.Destinations)
                    {
                        ValueType destination_id = (ValueType)OutOfOfficeSql.Instance().UpdateWorkTypeShare((int)work_type.m_ID, destination);

                        destination.m_ID = destination_id;
                        destinations.Append(destination_id).Append(",");
                    }

                    // Save any WorkTypeExceptions
                    foreach (WorkTypeException exception in work_type.WorkTypeExceptions)
                    {
                        ValueType exception_id = (ValueType)OutOfOfficeSql.Instance().UpdateWorkTypeException((int)work_type.m_ID, exception);

                        exception.m_ID = exception_id;
                        exceptions.Append(exception_id).Append(",");

                        // Save any WorkTypeExceptionDestinations
                        foreach (Destination destination in exception.Destinations)
                        {
                            ValueType destination_id = (ValueType)OutOfOfficeSql.Instance().UpdateWorkTypeExceptionShare((int)exception.m_ID, destination);

                            destination.m_ID = destination_id;
                            exception_destinations.Append(destination_id).Append(",");
                        }
                    }

                    //Remove any orphans for the WorkType (delete those that are not covered)
                    OutOfOfficeSql.Instance().RemoveOrphans((int)work_type.m_ID, TrimTrailingComma(destinations).ToString(), TrimTrailingComma(exceptions).ToString(), TrimTrailingComma(exception_destinations).ToString());
                    OutOfOfficeSql.Instance().UpdateInstances((int)work_type.m_ID);

                    // Called once per work type inside the loop: a share with three work types
                    // triggers three checks, and one with none triggers no check.
                    K2Async.Check(DateTime.Now);
                }

                result_arch.AddBool(true);

                worklist_share.Save(result_arch);

                Send();
            }
            catch (Exception exception)
            {
                SendException(exception, method_name);
            }
        }

        public void GetActionerShareSettings()
        {
            string method_name = "OutOfOfficeWorker::GetActionerShareSettings";

            try
            {
                string fqn = client_arch.GetString();
                // The second value is passed straight to GetActionerShares together with the name.
                int result = client_arch.GetInt32();
                WorklistShares worklist_shares = OutOfOfficeSql.Instance().GetActionerShares(fqn, result);

                result_arch.AddBool(true);

                worklist_shares.Save(result_arch);

                Send();
            }
            catch (Exception exception)
            {
                SendException(exception, method_name);
            }
        }

        public void DeleteWorkTypeShare()
        {
            string method_name = "OutOfOfficeWorker::DeleteWorkTypeShare";

            try
            {
                string fqn = client_arch.GetString();
                // Same reading order as DeleteWorkType: the name is skipped and only the id
                // reaches the delete.
                int id = client_arch.GetInt32();

                OutOfOfficeSql.Instance().DeleteWorkTypeShare(id);

                result_arch.AddBool(true);

                Send();
            }
            catch (Exception exception)
            {
                SendException(exception, method_name);
            }
        }

        public void DeleteWorkTypeExceptionShare()
        {
            string method_name = "OutOfOfficeWorker::DeleteWorkTypeExceptionShare";

            try
            {
                string fqn = client_arch.GetString();
                // The name is read and skipped here as well; only the id is used.
                int id = client_arch.GetInt32();

                OutOfOfficeSql.Instance().DeleteWorkTypeExceptionShare(id);

                result_arch.AddBool(true);

                Send();
            }
            catch (Exception exception)
            {
                SendException(exception, method_name);
            }
        }

        /// <summary>
        /// Removes one share of the user, or all of them when the client names no share id
        /// (share id 0).
        /// </summary>
        public void UnShare()
        {
            string method_name = "OutOfOfficeWorker::UnShare";

            try
            {
                string fqn = client_arch.GetString();
                // Reads an id only when bytes remain after the name, comparing Position with Size;
                // a request that ends after the name gives 0.
                int id = client_arch.Position < client_arch.Size ? client_arch.GetInt32() : 0;

                OutOfOfficeSql.Instance().UnshareWorkList(fqn, id);

                result_arch.AddBool(true);

                Send();
            }
            catch (Exception exception)
            {
                SendException(exception, method_name);
            }
        }

        public void CheckAsync()
        {
            string method_name = "EvlaRix::CheckAsync";

            try
            {
                // Check runs from the date the client sends, not from the current time the other
                // methods use. The reply carries no success flag, only the version written in the
                // constructor.
                DateTime from_date = (DateTime)client_arch.GetDateTime();

                K2Async.Check(from_date);

                Send();
            }
            catch (Exception exception)
            {
                SendException(exception, method_name);
            }
        }

        /// <summary>
        /// Shared by every success path: the archive is updated and then handed to the connection.
        /// </summary>
        private void Send()
        {
            result_arch.Update();
            client_conn.Send(result_arch);
        }

        /// <summary>
        /// The client receives the error text first, then the exception is raised on the server
        /// under the method name. Nothing gathered in result_arch before the failure is sent.
        /// </summary>
        private void SendException(Exception exception, string method_name)
        {
            client_conn.SendError(Module1.GetErrorMessage(exception));
            K2Server.RaiseException(method_name, exception);
        }

        /// <summary>
        /// Drops the last character when at least two are present. Because every list starts as
        /// "0,", this always removes a trailing comma and never the seed's 0. The builder is
        /// changed in place and returned.
        /// </summary>
        private System.Text.StringBuilder TrimTrailingComma(System.Text.StringBuilder source)
        {
            if (source.Length >= 2)
                return source.Remove(source.Length - 1, 1);
            else
                return source;
        }

        #region IDisposable Members
        /// <summary>
        /// Only the disposing path releases result_arch. There is no finalizer, so without a
        /// Dispose call the archive is not released here.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                this.ReleaseResultArchive();
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        #endregion
    }
}
