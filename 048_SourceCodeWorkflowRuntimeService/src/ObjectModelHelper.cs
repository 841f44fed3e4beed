/*
 * Copies data between the workflow client's ProcessInstance and WorklistItem objects and the
 * runtime service's K2Process and K2Worklist objects, in both directions. Copies toward the
 * service objects take every property and field, and put a resource warning text in place of
 * binary process data. Copies back to the client write only a few editable properties and those
 * field values that pass the change and type checks, with MustUpdate guarding reserved XML field
 * names. Each public method catches any exception, logs it as an error and returns null.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Workflow.RuntimeServices.Functions
{
    public static class ObjectModelHelper
    {
        #region Copy methods
        /// <summary>
        /// Copies the process.
        /// </summary>
        /// <param name="ProcessInstance">The process instance.</param>
        /// <param name="K2Process">The K2 process.</param>
        /// <returns></returns>
        public static RuntimeServices.Objects.K2Process CopyProcess(Client.ProcessInstance ProcessInstance,
            RuntimeServices.Objects.K2Process K2Process)
        {
            string msg = "";
            try
            {
                // Fills the caller's K2Process in place and returns that same reference. The
                // target and its DataFields and XmlFields collections must already exist;
                // otherwise the access throws and the method returns null.
                K2Process.Description = ProcessInstance.Description;
                K2Process.ExpectedDuration = ProcessInstance.ExpectedDuration;
                K2Process.Folder = ProcessInstance.Folder;
                K2Process.Folio = ProcessInstance.Folio;
                K2Process.FullName = ProcessInstance.FullName;
                K2Process.ID = ProcessInstance.ID;
                // Guid, StartDate and Status1 are stored as text. The reverse copies never read
                // them, so changes made to them on the service object are not written back.
                K2Process.Guid = ProcessInstance.Guid.ToString();
                K2Process.MetaData = ProcessInstance.MetaData;
                K2Process.Name = ProcessInstance.Name;
                K2Process.Priority = ProcessInstance.Priority;
                K2Process.StartDate = ProcessInstance.StartDate.ToString();
                K2Process.Status1 = ProcessInstance.Status1.ToString();

                // Fields are appended without clearing the target collections first, so filling
                // the same K2Process twice lists each field twice.
                foreach (Client.DataField df in ProcessInstance.DataFields)
                {
                    RuntimeServices.Objects.K2DataField dataField = new RuntimeServices.Objects.K2DataField();
                    dataField.Name = df.Name;

                    //Binary fields are not Displayed
                    if (df.ValueType == Client.DataType.TypeBinary)
                    {
                        // The reverse copies skip fields whose instance type is binary, so this
                        // placeholder text is never written back over the real binary value.
                        dataField.Value = Resources.warningBinaryFieldNotDisplayed;
                    }
                    else
                    {
                        dataField.Value = df.Value;
                    }

                    K2Process.DataFields.Add(dataField);
                }

                // XML fields are copied verbatim, including the reserved names that MustUpdate
                // later blocks, so they are visible but cannot be changed through the reverse
                // copy.
                foreach (Client.XmlField xmlf in ProcessInstance.XmlFields)
                {
                    RuntimeServices.Objects.K2XmlField xmlField = new RuntimeServices.Objects.K2XmlField();
                    xmlField.Name = xmlf.Name;
                    xmlField.Value = xmlf.Value;
                    K2Process.XmlFields.Add(xmlField);
                }
                return K2Process;
            }
            catch (Exception ex)
            {
                // Anything assigned before the exception stays on the partly filled K2Process, but
                // the caller receives null.
                msg = "[ObjectModelHelper:CopyWorklistItem1], Error copying worklistItem :" + ex.ToString();
                EventLogAssist.WriteErrorToLog(EventLogAssist.workflowIntegrationSource, msg);
                return null;
            }
        }

        /// <summary>
        /// Copies the process.
        /// </summary>
        /// <param name="K2Process">The K2 process.</param>
        /// <param name="ProcessInstance">The process instance.</param>
        /// <returns></returns>
        public static Client.ProcessInstance CopyProcess(RuntimeServices.Objects.K2Process K2Process,
            Client.ProcessInstance ProcessInstance)
        {
            string msg = "";
            try
            {
                // Only ExpectedDuration, Folio and Priority go back to the instance; edits to
                // Description, Name or the other copied properties are ignored.
                ProcessInstance.ExpectedDuration = K2Process.ExpectedDuration;
                ProcessInstance.Folio = K2Process.Folio;
                ProcessInstance.Priority = K2Process.Priority;

                foreach (RuntimeServices.Objects.K2DataField df in K2Process.DataFields)
                {
                    // The && chain stops at the first false test, so the indexer result is checked
                    // before its Value is read. A null incoming value is skipped, so it can never
                    // clear a field. A field whose current value is null is also skipped, so it
                    // cannot be set by this path.
                    if (df.Value != null && ProcessInstance.DataFields[df.Name] != null && ProcessInstance.DataFields[df.Name].Value != null)
                    {
                        // Example: if the instance holds "Approved" and the incoming value is
                        // "Approved", nothing is written. If the incoming value is "Rejected" and
                        // the field is not binary, the field is overwritten.
                        if (!ProcessInstance.DataFields[df.Name].Value.Equals(df.Value))
                        {
                            //this will check to see if the datafield in K2 is a binary datafield.
                            if (ProcessInstance.DataFields[df.Name].ValueType != Client.DataType.TypeBinary)
                            {
                                ProcessInstance.DataFields[df.Name].Value = df.Value;
                            }
                        }
                    }
                }

                foreach (RuntimeServices.Objects.K2XmlField xmlf in K2Process.XmlFields)
                {
                    // MustUpdate is the last test, so it runs only for names that exist, hold a
                    // value and have actually changed.
                    if (xmlf.Value != null && ProcessInstance.XmlFields[xmlf.Name] != null && ProcessInstance.XmlFields[xmlf.Name].Value != null &&
                        !ProcessInstance.XmlFields[xmlf.Name].Value.Equals(xmlf.Value) && MustUpdate(xmlf.Name))
                    {
                        ProcessInstance.XmlFields[xmlf.Name].Value = xmlf.Value;
                    }
                }
                // Returns the same instance that was passed in, now carrying the accepted changes.
                return ProcessInstance;
            }
            catch (Exception ex)
            {
                msg = "[ObjectModelHelper:CopyWorklistItem2], Error copying worklistItem :" + ex.ToString();
                EventLogAssist.WriteErrorToLog(EventLogAssist.workflowIntegrationSource, msg);
                return null;
            }
        }

        /// <summary>
        /// Must update the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private static bool MustUpdate(string value)
        {
            //This XMLField is used by the SharePoint Workflow Integration engine only and should not be updated.
            if (value.ToLower().Equals("spintegrationdata"))
            {
                // Names are lower-cased before comparison, so "SPIntegrationData" and
                // "spintegrationdata" both block the update.
                return false;
            }

            //This XMLField is used for document upload events only and should not be updated.
            if (value.ToLower().Equals("wfiprocessdocuments"))
            {
                return false;
            }

            //This XMLField is used for List item binding events only and should not be updated.
            if (value.ToLower().Equals("wfiprocesslistitems"))
            {
                return false;
            }

            //This XMLField is used by the SharePoint Communications library only and should not be updated.
            if (value.ToLower().Equals("spcomments"))
            {
                return false;
            }

            // Any other name, including an empty one, may be updated.
            return true;
        }

        /// <summary>
        /// Copies the worklist item.
        /// </summary>
        /// <param name="WorklistItem">The worklist item.</param>
        /// <param name="K2Worklist">The K2 worklist.</param>
        /// <returns></returns>
        public static RuntimeServices.Objects.K2Worklist CopyWorklistItem(Client.WorklistItem WorklistItem,
            RuntimeServices.Objects.K2Worklist K2Worklist)
        {
            string msg = "";
            try
            {
                // K2Worklist must arrive with non-null ProcessInstance,
                // ActivityInstanceDestination, EventInstance and Actions. A missing one throws,
                // and the method returns null with earlier assignments left in place.
                K2Worklist.SerialNumber = WorklistItem.SerialNumber;
                K2Worklist.Data = WorklistItem.Data;
                K2Worklist.AllocatedUser = WorklistItem.AllocatedUser;
                K2Worklist.ID = WorklistItem.ID;

                // Only each action's name is carried over.
                foreach (Client.Action act in WorklistItem.Actions)
                {
                    RuntimeServices.Objects.K2Action wlAct = new RuntimeServices.Objects.K2Action();
                    wlAct.Name = act.Name;
                    K2Worklist.Actions.Add(wlAct);

                }

                // This block repeats the CopyProcess mapping step for step, so a change to one
                // mapping belongs in the other as well.
                K2Worklist.ProcessInstance.Description = WorklistItem.ProcessInstance.Description;
                K2Worklist.ProcessInstance.ExpectedDuration = WorklistItem.ProcessInstance.ExpectedDuration;
                K2Worklist.ProcessInstance.Folder = WorklistItem.ProcessInstance.Folder;
                K2Worklist.ProcessInstance.Folio = WorklistItem.ProcessInstance.Folio;
                K2Worklist.ProcessInstance.FullName = WorklistItem.ProcessInstance.FullName;
                K2Worklist.ProcessInstance.ID = WorklistItem.ProcessInstance.ID;
                K2Worklist.ProcessInstance.Guid = WorklistItem.ProcessInstance.Guid.ToString();
                K2Worklist.ProcessInstance.MetaData = WorklistItem.ProcessInstance.MetaData;
                K2Worklist.ProcessInstance.Name = WorklistItem.ProcessInstance.Name;
                K2Worklist.ProcessInstance.Priority = WorklistItem.ProcessInstance.Priority;
                K2Worklist.ProcessInstance.StartDate = WorklistItem.ProcessInstance.StartDate.ToString();
                K2Worklist.ProcessInstance.Status1 = WorklistItem.ProcessInstance.Status1.ToString();

                // As in CopyProcess, binary process data fields are replaced by the warning text.
                foreach (Client.DataField df in WorklistItem.ProcessInstance.DataFields)
                {
                    RuntimeServices.Objects.K2DataField dataField = new RuntimeServices.Objects.K2DataField();
                    dataField.Name = df.Name;

                    //Binary fields are not Displayed
                    if (df.ValueType == Client.DataType.TypeBinary)
                    {
                        dataField.Value = Resources.warningBinaryFieldNotDisplayed;
                    }
                    else
                    {
                        dataField.Value = df.Value;
                    }

                    K2Worklist.ProcessInstance.DataFields.Add(dataField);
                }

                foreach (Client.XmlField xmlf in WorklistItem.ProcessInstance.XmlFields)
                {
                    RuntimeServices.Objects.K2XmlField xmlField = new RuntimeServices.Objects.K2XmlField();
                    xmlField.Name = xmlf.Name;
                    xmlField.Value = xmlf.Value;
                    K2Worklist.ProcessInstance.XmlFields.Add(xmlField);
                }

                // The activity destination has no Folder, Folio, FullName or Guid to copy, and its
                // StartDate becomes text.
                K2Worklist.ActivityInstanceDestination.Description = WorklistItem.ActivityInstanceDestination.Description;
                K2Worklist.ActivityInstanceDestination.ExpectedDuration = WorklistItem.ActivityInstanceDestination.ExpectedDuration;
                K2Worklist.ActivityInstanceDestination.ID = WorklistItem.ActivityInstanceDestination.ID;
                K2Worklist.ActivityInstanceDestination.MetaData = WorklistItem.ActivityInstanceDestination.MetaData;
                K2Worklist.ActivityInstanceDestination.Name = WorklistItem.ActivityInstanceDestination.Name;
                K2Worklist.ActivityInstanceDestination.Priority = WorklistItem.ActivityInstanceDestination.Priority;
                K2Worklist.ActivityInstanceDestination.StartDate = WorklistItem.ActivityInstanceDestination.StartDate.ToString();

                foreach (Client.DataField df in WorklistItem.ActivityInstanceDestination.DataFields)
                {
                    RuntimeServices.Objects.K2DataField dataField = new RuntimeServices.Objects.K2DataField();
                    dataField.Name = df.Name;
                    // Activity data fields are copied as raw values, without the binary
                    // placeholder used for process fields.
                    dataField.Value = df.Value;
                    //if Activity DataFields collection is not null, then add DataField
                    if (K2Worklist.ActivityInstanceDestination.DataFields != null)
                    {
                        // Only the activity collections are null-checked. When one is null, its
                        // fields are read and then dropped, while a null process collection above
                        // throws instead.
                        K2Worklist.ActivityInstanceDestination.DataFields.Add(dataField);
                    }
                }

                foreach (Client.XmlField xmlf in WorklistItem.ActivityInstanceDestination.XmlFields)
                {
                    RuntimeServices.Objects.K2XmlField xmlField = new RuntimeServices.Objects.K2XmlField();
                    xmlField.Name = xmlf.Name;
                    xmlField.Value = xmlf.Value;
                    //if Activity XmlFields collection is not null, then add XmlField
                    if (K2Worklist.ActivityInstanceDestination.XmlFields != null)
                    {
                        K2Worklist.ActivityInstanceDestination.XmlFields.Add(xmlField);
                    }
                }

                // The event instance contributes only scalar properties; it has no field
                // collections here.
                K2Worklist.EventInstance.Description = WorklistItem.EventInstance.Description;
                K2Worklist.EventInstance.ExpectedDuration = WorklistItem.EventInstance.ExpectedDuration;
                K2Worklist.EventInstance.ID = WorklistItem.EventInstance.ID;
                K2Worklist.EventInstance.MetaData = WorklistItem.EventInstance.MetaData;
                K2Worklist.EventInstance.Name = WorklistItem.EventInstance.Name;
                K2Worklist.EventInstance.Priority = WorklistItem.EventInstance.Priority;
                K2Worklist.EventInstance.StartDate = WorklistItem.EventInstance.StartDate.ToString();
                return K2Worklist;
            }
            catch (Exception ex)
            {
                // Failures are logged as errors, and the caller gets null even though the target
                // may be partly filled.
                msg = "[ObjectModelHelper:CopyWorklistItem1], Error copying worklistItem :" + ex.ToString();
                EventLogAssist.WriteErrorToLog(EventLogAssist.workflowIntegrationSource, msg);
                return null;
            }
        }

        /// <summary>
        /// Copies the worklist item.
        /// </summary>
        /// <param name="K2Worklist">The K2 worklist.</param>
        /// <param name="WorklistItem">The worklist item.</param>
        /// <returns></returns>
        public static Client.WorklistItem CopyWorklistItem(RuntimeServices.Objects.K2Worklist K2Worklist,
            Client.WorklistItem WorklistItem)
        {
            string msg = "";
            try
            {
                // Process properties go back first. The activity and event sections follow, so an
                // exception in a later section leaves the earlier writes in place.
                WorklistItem.ProcessInstance.ExpectedDuration = K2Worklist.ProcessInstance.ExpectedDuration;
                WorklistItem.ProcessInstance.Folio = K2Worklist.ProcessInstance.Folio;
                WorklistItem.ProcessInstance.Priority = K2Worklist.ProcessInstance.Priority;

                // As in CopyProcess, binary fields are skipped and reserved XML fields are filtered
                // by MustUpdate.
                foreach (RuntimeServices.Objects.K2DataField df in K2Worklist.ProcessInstance.DataFields)
                {
                    // Example: the instance holds 10 and the incoming value is 12 on a non-binary
                    // field, so 12 is written. If the incoming value is null or still 10, the
                    // field is left alone.
                    if (WorklistItem.ProcessInstance.DataFields[df.Name] != null && WorklistItem.ProcessInstance.DataFields[df.Name].Value != null &&
                        df.Value != null && !WorklistItem.ProcessInstance.DataFields[df.Name].Value.Equals(df.Value) &&
                        WorklistItem.ProcessInstance.DataFields[df.Name].ValueType != Client.DataType.TypeBinary)
                    {
                        WorklistItem.ProcessInstance.DataFields[df.Name].Value = df.Value;
                    }
                }

                foreach (RuntimeServices.Objects.K2XmlField xmlf in K2Worklist.ProcessInstance.XmlFields)
                {
                    if (WorklistItem.ProcessInstance.XmlFields[xmlf.Name] != null && WorklistItem.ProcessInstance.XmlFields[xmlf.Name].Value != null &&
                        xmlf.Value != null && !WorklistItem.ProcessInstance.XmlFields[xmlf.Name].Value.Equals(xmlf.Value) && MustUpdate(xmlf.Name))
                    {
                        WorklistItem.ProcessInstance.XmlFields[xmlf.Name].Value = xmlf.Value;
                    }
                }

                // Only ExpectedDuration and Priority are written back for the activity
                // destination.
                WorklistItem.ActivityInstanceDestination.ExpectedDuration = K2Worklist.ActivityInstanceDestination.ExpectedDuration;
                WorklistItem.ActivityInstanceDestination.Priority = K2Worklist.ActivityInstanceDestination.Priority;

                foreach (RuntimeServices.Objects.K2DataField df in K2Worklist.ActivityInstanceDestination.DataFields)
                {
                    // Activity data fields get the null and change tests but no binary-type test.
                    if (WorklistItem.ActivityInstanceDestination.DataFields[df.Name] != null && WorklistItem.ActivityInstanceDestination.DataFields[df.Name].Value != null &&
                        df.Value != null && !WorklistItem.ActivityInstanceDestination.DataFields[df.Name].Value.Equals(df.Value))
                    {
                        WorklistItem.ActivityInstanceDestination.DataFields[df.Name].Value = df.Value;
                    }
                }

                foreach (RuntimeServices.Objects.K2XmlField xmlf in K2Worklist.ActivityInstanceDestination.XmlFields)
                {
                    // Every activity XML field is written with no null, change or MustUpdate test.
                    // If the indexer returns null for a name, reading .Value throws, and the catch
                    // returns null after the earlier writes.
                    WorklistItem.ActivityInstanceDestination.XmlFields[xmlf.Name].Value = xmlf.Value;
                }

                // Only ExpectedDuration and Priority are written back for the event instance.
                WorklistItem.EventInstance.ExpectedDuration = K2Worklist.EventInstance.ExpectedDuration;
                WorklistItem.EventInstance.Priority = K2Worklist.EventInstance.Priority;
                return WorklistItem;
            }
            catch (Exception ex)
            {
                msg = "[ObjectModelHelper:CopyWorklistItem2], Error copying worklistItem :" + ex.ToString();
                EventLogAssist.WriteErrorToLog(EventLogAssist.workflowIntegrationSource, msg);
                return null;
            }
        }

        /// <summary>
        /// Updates the proc instance data and XML fields.
        /// </summary>
        /// <param name="K2Process">The K2 process.</param>
        /// <param name="ProcessInstance">The process instance.</param>
        /// <returns></returns>
        public static Client.ProcessInstance UpdateProcInstanceDataAndXmlFields(RuntimeServices.Objects.K2Process K2Process, Client.ProcessInstance ProcessInstance)
        {

            // Works like the reverse CopyProcess but writes only data and XML fields, leaving
            // ExpectedDuration, Folio and Priority untouched.
            try
            {
                foreach (RuntimeServices.Objects.K2DataField df in K2Process.DataFields)
                {
                    // Same rule as the reverse CopyProcess: only existing, non-null, changed,
                    // non-binary values are written.
                    if (ProcessInstance.DataFields[df.Name] != null && ProcessInstance.DataFields[df.Name].Value != null &&
                        df.Value != null && !ProcessInstance.DataFields[df.Name].Value.Equals(df.Value) &&
                        ProcessInstance.DataFields[df.Name].ValueType != Client.DataType.TypeBinary)
                    {
                        ProcessInstance.DataFields[df.Name].Value = df.Value;
                    }
                }

                foreach (RuntimeServices.Objects.K2XmlField xmlf in K2Process.XmlFields)
                {
                    // The XML rule matches the other reverse copies: the field must exist, hold a
                    // value and differ, and MustUpdate must allow its name.
                    if (ProcessInstance.XmlFields[xmlf.Name] != null && ProcessInstance.XmlFields[xmlf.Name].Value != null &&
                        xmlf.Value != null && !ProcessInstance.XmlFields[xmlf.Name].Value.Equals(xmlf.Value) && MustUpdate(xmlf.Name))
                    {
                        ProcessInstance.XmlFields[xmlf.Name].Value = xmlf.Value;
                    }
                }
                return ProcessInstance;
            }
            catch (Exception ex)
            {
                // On failure the instance may already hold some of the new field values, though
                // the caller receives null.
                string msg = "[ObjectModelHelper:UpdateProcInstanceDataAndXmlFields], Error copying process :" + ex.ToString();
                EventLogAssist.WriteErrorToLog(EventLogAssist.workflowIntegrationSource, msg);
                return null;
            }

        }
        #endregion
    }
}
