/*
 * Takes events off an MSMQ queue, saves each one through Helper and then processes it. Messages
 * that fail are moved to a second error queue. InitializeQueue must run first: it fills the static
 * queue fields that every instance and method shares. GetEventsFromQueue then loops forever,
 * calling RecieveMessage, which handles one message per transaction. GetQueueErrorItems lists
 * error-queue items as XML, and RetryQueueErrorItem moves one of them back to the main queue in a
 * single transaction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Messaging;
using System.Text;


using SourceCode.Logging;
using System.Xml;
using SourceCode.EventBus.Interfaces;
using SourceCode.EventBus.Server.MessageQueueHelper;
using SourceCode.EventBus.Common;
using SourceCode.EventBus.Utils;


namespace SourceCode.EventBus.MSMQSource
{
    public class MessagesFromSource : IMessageSource
    {
        /// <summary>
        /// Both queues are static, so all instances share them, and a later InitializeQueue call
        /// replaces them for every caller.
        /// </summary>
        private static MessageQueue messageQueue = null;
        private static MessageQueue messageErrorQueue = null;
        public static ILogger _logger;
        static string className = "MSMQ";
        /// <summary>
        /// Result carried to the end of InitializeQueue; being static, a value set by one call or
        /// branch stays until another assignment overwrites it.
        /// </summary>
        private static bool returnValue = false;

        /// <summary>
        /// Sets up the main queue, then the error queue, returning false at the first failure. The
        /// checks use == "", so a null path passes them; its ToLower call then throws, and the
        /// outer catch turns that into false.
        /// </summary>
        public bool InitializeQueue(string queueData, string queueErrorData, ILogger logger)
        {
            try
            {
                _logger = logger;
                if (queueData == "")
                {
                    logMessage(className + ".TestConnectivity", (long)EventBusInterfaceEventCodes.EventBusInterfaceNullConfigurationData, @"msmqpath");
                    return false;
                }

                // Paths containing ":direct=" (compared in lower case) are opened as given and
                // only checked for CanWrite. Other paths are checked with Exists and created when
                // missing.
                if (queueData.ToLower().Contains(":direct="))
                {
                    messageQueue = new MessageQueue(queueData);

                    if (messageQueue.CanWrite == false)
                    {
                        logMessage(className + ".TestConnectivity", (long)EventBusInterfaceEventCodes.EventBusInterfaceWritePermissionDenied, queueData);
                        return false;
                    }
                }
                else if (MessageQueue.Exists(queueData))
                {
                    messageQueue = new MessageQueue(queueData);
                    returnValue = true;
                }
                else
                {
                    logMessage(className + ".TestConnectivity", (long)EventBusInterfaceEventCodes.EventBusInterfaceMSMQNotExist, queueData);
                    try
                    {
                        // The second argument creates a transactional queue, which the
                        // MessageQueueTransaction calls in RecieveMessage and RetryQueueErrorItem
                        // work with.
                        messageQueue = MessageQueue.Create(queueData, true);
                        logMessage(className + ".TestConnectivity", (long)EventBusInterfaceEventCodes.EventBusInterfaceMSMQCreated, queueData);
                        returnValue = true;
                    }
                    catch (Exception ex)
                    {

                        logMessage(className + ".TestConnectivity", (long)EventBusInterfaceEventCodes.EventBusInterfaceMSMQCreateFailed, queueData, ex.Message);
                        return false;
                    }
                }


                // The error queue is only examined once the main queue step has not returned
                // false.
                if (queueErrorData == "")
                {
                    logMessage(className + ".TestConnectivity", (long)EventBusInterfaceEventCodes.EventBusInterfaceNullConfigurationData, @"msmqerrorpath");
                    return false;
                }

                if (queueErrorData.ToLower().Contains(":direct="))
                {

                    messageErrorQueue = new MessageQueue(queueErrorData);

                    if (messageErrorQueue.CanWrite == false)
                    {
                        logMessage(className + ".TestConnectivity", (long)EventBusInterfaceEventCodes.EventBusInterfaceWritePermissionDenied, queueErrorData);
                        return false;
                    }
                    returnValue = true;
                }
                else if (MessageQueue.Exists(queueErrorData))
                {
                    messageErrorQueue = new MessageQueue(queueErrorData);
                    returnValue = true;
                }
                else
                {
                    logMessage(className + ".TestConnectivity", (long)EventBusInterfaceEventCodes.EventBusInterfaceMSMQNotExist, queueErrorData);
                    try
                    {
                        messageErrorQueue = MessageQueue.Create(queueErrorData, true);
                        logMessage(className + ".TestConnectivity", (long)EventBusInterfaceEventCodes.EventBusInterfaceMSMQCreated, queueErrorData);
                        returnValue = true;
                    }
                    catch (Exception ex)
                    {

                        // Unlike the main-queue branch, a failed create here does not return; it
                        // sets false and falls through to the final return.
                        logMessage(className + ".TestConnectivity", (long)EventBusInterfaceEventCodes.EventBusInterfaceMSMQCreateFailed, queueErrorData, ex.Message);
                        returnValue = false;
                    }
                }


            }
            catch (Exception ex)
            {
                // Any unexpected exception is logged against the main queue path, even when the
                // error queue step failed.
                logMessage(className + ".TestConnectivity", (long)EventBusInterfaceEventCodes.EventBusInterfaceUndefinedErrorTestingConnectivity, queueData, ex.Message);
                return false;
            }
            return returnValue;
        }

        /// <summary>
        /// Never returns, so it occupies the calling thread. It needs a successful InitializeQueue
        /// first; otherwise the null queues throw at the formatter lines.
        /// </summary>
        public void GetEventsFromQueue()
        {
            
            // The binary formatter lets msg.Body deserialise into the ResolvedCustomEvent that
            // RecieveMessage casts to. The error queue gets the same formatter so moved messages
            // read the same way.
            messageQueue.Formatter = new BinaryMessageFormatter();
            messageErrorQueue.Formatter = new BinaryMessageFormatter();

            logMessage(className + ".GetEventsFromQueue", (long)EventBusInterfaceEventCodes.EventBusInterfaceMessageRecieve);

            //Recieve Messages
            while (true)
            {
                // Each call handles one message, and an exception inside it is caught and logged
                // there, so the loop keeps running.
                RecieveMessage();
                
            }

            

        }




        /// <summary>
        /// Get all items from the underlying message error queue.
        /// </summary>
        /// <returns>XML string with the errors</returns>
        public string GetQueueErrorItems()
        {
            System.Xml.XmlWriter xmlw = null;
            System.Text.StringBuilder sb = null;

            int customEventID = 0;

            try
            {
                sb = new System.Text.StringBuilder();
                xmlw = System.Xml.XmlWriter.Create(sb);

                System.Guid msgGuid;
                // GetAllMessages reads a snapshot and leaves the messages in the error queue.
                System.Messaging.Message[] msgs = messageErrorQueue.GetAllMessages();
                xmlw.WriteStartElement("data");

                foreach (System.Messaging.Message msg in msgs)
                {
                    string strlabel = msg.Label;
                    if (string.IsNullOrEmpty(strlabel) == false)
                    {
                        // Only labels containing "Custom Event" are listed. The text between "("
                        // and ")" must parse as an int, and the text from two characters after the
                        // first ":" must be a GUID. For example, a label "Custom Event (42): "
                        // followed by a GUID gives customeventid 42. A label that does not parse
                        // throws, and the whole call fails through the rethrow.
                        if (strlabel.IndexOf("Custom Event") > -1)
                        {
                            xmlw.WriteStartElement("item");

                            customEventID = int.Parse(StringUtils.GetStringBetweenChars(strlabel, "(", ")"));
                            msgGuid = new Guid(strlabel.Substring(strlabel.IndexOf(":") + 2));

                            xmlw.WriteAttributeString("customeventid", customEventID.ToString());
                            xmlw.WriteAttributeString("messageguid", msgGuid.ToString());
                            xmlw.WriteAttributeString("messageid", msg.Id);

                            xmlw.WriteEndElement();
                        }
                    }

                }

                // Closes the root, giving output such as <data><item customeventid="42"
                // messageguid="..." messageid="..."/></data>. Flush pushes the writer's buffered
                // output into sb before it is read.
                xmlw.WriteEndElement();
                xmlw.Flush();

                return sb.ToString();
            }

            catch
            {
                throw;
            }
            finally
            {
                xmlw = null;
                sb = null;
            }
        }

        /// <summary>
        /// Retry (process) an item in the underlying message error queue.
        /// </summary>
        /// <param name="messageID">The ID of the error queue object to process.</param>
        /// <returns>Boolean to indicate success</returns>
        public bool RetryQueueErrorItem(string messageID)
        {
            // Receiving from the error queue and sending to the main queue share one transaction,
            // so either both happen on Commit or, after Abort, the message stays in the error
            // queue.
            System.Messaging.MessageQueueTransaction LocalErrorMessageTransaction = new System.Messaging.MessageQueueTransaction();

            System.Messaging.Message msg = null;
            bool begin = false;
            try
            {
                LocalErrorMessageTransaction.Begin();
                begin = true;

                msg = messageErrorQueue.ReceiveById(messageID, LocalErrorMessageTransaction);

                messageQueue.Send(msg, LocalErrorMessageTransaction);

                LocalErrorMessageTransaction.Commit();

                return true;
            }
            catch
            {
                // Abort is only valid once Begin has succeeded, hence the flag.
                if (begin)
                {
                    LocalErrorMessageTransaction.Abort();
                }
                // The exception still reaches the caller; true is only returned after Commit.
                throw;
            }
            finally
            {
                if (LocalErrorMessageTransaction != null)
                {
                    if (begin)
                    {
                        LocalErrorMessageTransaction.Dispose();
                    }
                }
                if (msg != null)
                {
                    msg.Dispose();
                    msg = null;
                }
            }

        }

        /// <summary>
        /// Removes one message and saves it under a transaction. Commit happens before
        /// ProcessEvent, so a failure in ProcessEvent leaves the message consumed and saved. The
        /// catch then sees the Committed status and does not move anything to the error queue.
        /// </summary>
        private static void RecieveMessage()
        {
            int eventInstanceID = 0;

            MessageQueueTransaction outerMSMQTransaction = new MessageQueueTransaction();
            System.Messaging.Message msg = null;

            try
            {
                outerMSMQTransaction.Begin();

                // Receive blocks until a message arrives.
                msg = messageQueue.Receive(outerMSMQTransaction);
                eventInstanceID = Helper.SaveQueueMessage((ResolvedCustomEvent)msg.Body);
                // A zero id is treated as a failed save and thrown, so the catch aborts the
                // transaction instead of committing.
                if (eventInstanceID == 0)
                {
                    throw new System.Exception("Unable to save event instance to database.");
                }
                outerMSMQTransaction.Commit();

                Helper.ProcessEvent(eventInstanceID);
            }
            catch (Exception ex)
            {
                // Log internal exceptions
                logMessage(className + ".RecieveMessage", (long)EventBusInterfaceEventCodes.EventBusInterfaceMessageRecieveInternalException, "Item:" + eventInstanceID + " - " + ex.ToString());

                // Need to abort if in a Transaction
                if (outerMSMQTransaction.Status != MessageQueueTransactionStatus.Committed)
                {
                    try
                    {
                        // Aborting returns the message to the queue. A fresh transaction on the
                        // same object then receives the message at the front of the queue and
                        // sends it to the error queue, so the two steps commit together.
                        outerMSMQTransaction.Abort();
                        //Send to Error Queue
                        System.Messaging.Message msgMoveToError = null;

                        outerMSMQTransaction.Begin();
                        msgMoveToError = messageQueue.Receive(outerMSMQTransaction);
                        messageErrorQueue.Send(msgMoveToError, outerMSMQTransaction);
                        outerMSMQTransaction.Commit();

                    }
                    catch (Exception e)
                    {
                        logMessage(className + ".RecieveMessage", (long)EventBusInterfaceEventCodes.EventBusInterfaceMessageRecieveInternalException, "Move to ErrorQueue " + e.ToString());
                        // If the move fails, the transaction is aborted again. The message then
                        // stays in the main queue and is received again on the next loop.
                        if (outerMSMQTransaction.Status != MessageQueueTransactionStatus.Committed)
                        {
                            try
                            {
                                outerMSMQTransaction.Abort();
                            }
                            catch (Exception ee)
                            {
                                logMessage(className + ".RecieveMessage", (long)EventBusInterfaceEventCodes.EventBusInterfaceMessageRecieveInternalException, "Move to ErrorQueue Abort " + ee.ToString());
                            }
                        }
                    }
                }
            }
            finally
            {

                if (outerMSMQTransaction != null)
                {
                    // The transaction is disposed on every path, after Commit, Abort or failure.
                    outerMSMQTransaction.Dispose();

                }
                if (msg != null)
                {
                    msg.Dispose();
                    msg = null;
                }
            }

        }


        /// <summary>
        /// Logs the message to the Logger if the logger is set.
        /// </summary>
        /// <param name="source">The component name/location of the message.</param>
        /// <param name="messageCode">The unique message code</param>
        /// <param name="messageParameters">Placeholder replacements</param>
        private static void logMessage(string source, long messageCode, params string[] messageParameters)
        {
            // Logging is skipped until InitializeQueue has stored a non-null logger.
            if (_logger != null)
            {
                _logger.LogMessage(source, messageCode, messageParameters);
            }
        }
    }
}
