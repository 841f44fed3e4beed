using System;
using System.Messaging;
using System.Xml;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Properties;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;
using System.Drawing;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using System.Threading;
using Microsoft.Win32;

namespace SourceCode.Configuration.Checklist.Tasks
{
    /// <summary>
    /// Checks that a queue can be created.
    /// </summary>
    public class MessageQueueEnabled : Task
    {
        // Queue name resolver.
        private Resolver _queueName;

        // Actual queue name with server prefix.
        private string _actualQueue;

        // Reason for failure.
        string _failureReason;

        // Set true if MSMQ installed correctly.
        private bool _msmqInstallCorrect;

        // Set true if workgroup if correct for computer.
        private bool _msmqWorkgroupCorrect;

        // Set true if AD integration installed.
        private bool _msmqADIntegrationInstalled;

        // Set true if a public queue can be created.
        private bool _msmqPublicQueueCreated;

        // Set true if a public queue can be deleted and NOT blocked by DT_Transaction
        private bool _msmqPublicQueueDeleted;

        /// <summary>
        /// Runs the actual check for validation and generates the checklist result.
        /// </summary>
        protected override void OnValidate()
        {
            // Trace entries between this and the unindent call at the end are nested one level
            // deeper; an exception escaping this method skips the unindent.
            SC_Trace.WriteIndent("Start MessageQueueEnabled Validate.");

            // Get the actual queue name.
            _actualQueue = (string)_queueName;

            // Local variable to set queue is enabled.
            bool enabled = false;

            // Check if AD integration is installed.
            string _registryADIntergrationValue = ReadLocalMachine(@"SOFTWARE\Microsoft\MSMQ\Setup", "msmq_ADIntegrated");

            // ReadLocalMachine returns an empty string, never null, when the key, the value or the
            // access is missing, so the empty check below is the only absent case.
            SC_Trace.Write("Get 'msmq_ADIntegrated' key from '{0}'.", _registryADIntergrationValue);

            if (_registryADIntergrationValue == string.Empty)
            {
                _msmqADIntegrationInstalled = false;
                SC_Trace.Write("Registry key 'msmq_ADIntegrated' not found at '{0}'.", _registryADIntergrationValue);
            }
            else
            {
                // int.Parse throws on a non-numeric value here, unlike the workgroup and core
                // reads below, which catch parse errors and fall back to 0.
                if (int.Parse(_registryADIntergrationValue.ToString()) == 1)
                {
                    _msmqADIntegrationInstalled = true;
                    SC_Trace.Write("Registry key 'msmq_ADIntegrated' found at '{0}'.", _registryADIntergrationValue);
                }
                else
                {
                    _msmqADIntegrationInstalled = false;
                    SC_Trace.Write("Registry key 'msmq_ADIntegrated' not found at '{0}'.", _registryADIntergrationValue);
                }
            }

            // Check if computer is on domain.
            var _computerOnDomain = false;

            try
            {
                // Any failure to determine domain membership is treated as not on a domain, which
                // in turn makes the workgroup check below fail unless the Workgroup value is 0.
                _computerOnDomain = Network.IsInDomain();
            }
            catch
            {
                _computerOnDomain = false;
            }

            if (!_computerOnDomain)
            {
                SC_Trace.Write("Computer is not on a domain.");
            }
            else
            {
                SC_Trace.Write("Computer is on a domain.");
            }

            // Check workgroup is correct.

            string _registryWorkgroupValue = ReadLocalMachine(@"SOFTWARE\Microsoft\MSMQ\Parameters", "Workgroup");

            int _workgroupValue = 0;

            SC_Trace.Write("Get 'Workgroup' key from '{0}'.", _registryWorkgroupValue);

            // If the 'Workgroup' registry key is null
            // the computer is on a domain with AD enabled.
            // If the 'Workgroup' key is 0, MSMQ has correctly been connected to
            // AD. If the 'Workgroup' key is 1, MSMQ has corrrectly been
            // installed in a workgroup.
            if (String.IsNullOrEmpty(_registryWorkgroupValue))
            {
                // A missing Workgroup value counts as 0, so on a domain machine with no such value
                // the workgroup check passes.
                _workgroupValue = 0;

                SC_Trace.Write("'Workgroup' value is empty. Set 'workgroupValue' to '0'.");
            }
            else
            {
                try
                {
                    SC_Trace.Write("Parse 'workGroupValue'.");

                    _workgroupValue = int.Parse(_registryWorkgroupValue);
                }
                catch
                {
                    // An unparseable Workgroup value is also treated as 0; it passes only when the
                    // computer is on a domain.
                    SC_Trace.Write("Error parsing 'workGroupValue'. Set 'workgroupValue' to '0'.");

                    _workgroupValue = 0;
                }
            }

            // If MSMQ is correct installed in the workgroup,
            // the 'Workgroup' value in the registry is set to '1'.
            // If MSMQ is correct connected with AD, the 'Workgroup' registry value is set to '0'.
            // The 'Workgroup' value is set to '1' if MSMQ is installed in a workgroup.
            // If the computer is on a domain with AD enabled, the 'workgroupValue' variable = '0' and  '_computerOnDomain' = 'true'.
            if (_workgroupValue == 0 & _computerOnDomain == true)
            {
                // The single '&' is a non-short-circuit logical AND on bools; the result is the
                // same as '&&' since both operands are plain values.
                SC_Trace.Write("'workGroupValue' = '0' and the computer is on a domain. Set '_msmqWorkgroupCorrect' = true");

                _msmqWorkgroupCorrect = true;
            }
            else if (_workgroupValue == 1 && _computerOnDomain == false)
            {
                // Only the two pairings pass: value 0 on a domain, or value 1 off a domain. For
                // example, value 1 on a domain or value 0 off a domain sets the flag false.
                SC_Trace.Write("'workGroupValue' = '1' and the computer is not on a domain. Set '_msmqWorkgroupCorrect' = true");

                _msmqWorkgroupCorrect = true;
            }
            else
            {
                SC_Trace.Write("Set '_msmqWorkgroupCorrect' = false");

                _msmqWorkgroupCorrect = false;
            }

            // Check MSMQ install is correct.
            string _registryCoreValue = ReadLocalMachine(@"SOFTWARE\Microsoft\MSMQ\Setup", "msmq_Core");
            // Either of these two values being 1 is enough for the install to count as correct.
            string _registryCoreInstalledValue = ReadLocalMachine(@"SOFTWARE\Microsoft\MSMQ\Setup", "msmq_CoreInstalled");

            int _coreValue = 0;
            int _coreInstalledValue = 0;

            if (String.IsNullOrEmpty(_registryCoreValue))
            {
                _coreValue = 0;

                SC_Trace.Write("'msmq_Core' is null or empty. Set 'msmq_Core' = '0'");
            }
            else
            {
                SC_Trace.Write("'msmq_Core' is not null or empty.");

                try
                {
                    _coreValue = Int32.Parse(_registryCoreValue);

                    SC_Trace.Write("'msmq_Core' value is {0}", _coreValue);
                }
                catch (Exception ex)
                {
                    _coreValue = 0;

                    SC_Trace.Write("Error parsing 'msmq_Core'. Set 'msmq_Core' = '0'");

                    SC_Trace.Write("Exception Message: '{0}'.", ex.Message);
                }
            }

            if (String.IsNullOrEmpty(_registryCoreInstalledValue))
            {
                _coreInstalledValue = 0;

                SC_Trace.Write("'msmq_CoreInstalled' is null or empty. Set 'msmq_CoreInstalled' = '0'.");
            }
            else
            {
                SC_Trace.Write("'msmq_CoreInstalled' is not null or empty.");

                try
                {
                    _coreInstalledValue = Int32.Parse(_registryCoreInstalledValue);

                    SC_Trace.Write("'msmq_CoreInstalled' value is {0}", _coreInstalledValue);
                }
                catch (Exception ex)
                {
                    _coreInstalledValue = 0;

                    SC_Trace.Write("Error parsing 'msmq_CoreInstalled'. Set 'msmq_CoreInstalled' = '0'.");

                    SC_Trace.Write("Exception Message: '{0}'.", ex.Message);
                }
            }

            // Check if 'msmq_Core' = 1 or msmq_CoreInstalled = 1.
            if (_coreInstalledValue == 1 || _coreValue == 1)
            {
                // Only the first branch sets the flag true; the three branches after it all set it
                // false and differ only in the trace text.
                SC_Trace.Write("'msmq_Core' value and 'msmq_CoreInstalled' value is correct. Set '_msmqInstallCorrect' = 'true'.");

                _msmqInstallCorrect = true;
            }
            else if (_coreValue != 1)
            {
                SC_Trace.Write("'msmq_Core' value is not correct. Set '_msmqInstallCorrect' = 'false'.");

                _msmqInstallCorrect = false;
            }
            else if (_coreInstalledValue != 1)
            {
                SC_Trace.Write("'msmq_CoreInstalled' value is not correct. Set '_msmqInstallCorrect' = 'false'.");

                _msmqInstallCorrect = false;
            }
            else
            {
                SC_Trace.Write("Set '_msmqInstallCorrect' = 'false'.");

                _msmqInstallCorrect = false;
            }

            // If MSMQ is installed, check the functionality.
            if (_msmqInstallCorrect && _msmqADIntegrationInstalled && _msmqWorkgroupCorrect)
            {
                // The live queue test runs only when all three registry and domain checks pass;
                // otherwise both queue flags stay false and the result fails without touching
                // MSMQ.
                SC_Trace.Write("Try to create a temporary public queue.");

                try
                {
                    // Create the public queue.
                    MessageQueue publicQueue = MessageQueue.Create(_actualQueue);

                    SC_Trace.Write("Temporary public queue '{0}' created.", _actualQueue);

                    // Close the queue reference.
                    publicQueue.Dispose();

                    _msmqPublicQueueCreated = true;
                }
                catch (Exception ex)
                {
                    // This message is kept and shown in red in the view, both on failure and when
                    // the overall result passes.
                    _failureReason = ex.Message;

                    _msmqPublicQueueCreated = false;

                    SC_Trace.Write("Error creating temporary public queue '{0}'.", _actualQueue);

                    SC_Trace.Write("Exception Message: {0}", ex.Message);
                }

                // If the queue is created, try to remove it
                if (_msmqPublicQueueCreated)
                {
                    // Set counter for retyring.
                    for (int i = 3; i > 0; i--)
                    {
                        // Delay while the MSMQ DT_Transaction clears.
                        Thread.Sleep(3000);

                        // Each of up to three attempts waits 3 seconds first, so a queue that
                        // never goes away costs about 9 seconds before giving up.
                        try
                        {
                            if (MessageQueue.Exists(_actualQueue))
                            {
                                // Delete the queue.
                                MessageQueue.Delete(_actualQueue);

                                SC_Trace.Write("Delete temporary public queue '{0}'.", _actualQueue);
                            }

                            // Also set when the queue no longer exists before deleting, so a queue
                            // removed by other means still counts as deleted.
                            _msmqPublicQueueDeleted = true;

                            // Exit retry for loop.
                            i=0;

                        }
                        catch (Exception ex)
                        {
                            // If the queue still exists
                            if (MessageQueue.Exists(_actualQueue))
                            {
                                // Only the last failing attempt's message survives; earlier
                                // attempts overwrite it.
                                _failureReason = String.Format(TaskResources.MessageQueue_Fail_CantDelete, ex.Message);

                                _msmqPublicQueueDeleted = false;

                                SC_Trace.Write("Error trying to delete temporary public queue '{0}'.", _actualQueue);

                                SC_Trace.Write("Exception Message: '{0}'.", ex.Message);
                            }
                            else
                            {
                                // Delete threw but the queue is gone anyway, so this counts as a
                                // successful delete and stops retrying.
                                _msmqPublicQueueDeleted = true;

                                // Exit retry for loop.
                                i=0;
                            }
                        }
                    }
                }
            }

            // Set the result
            if (_msmqInstallCorrect && _msmqADIntegrationInstalled && _msmqWorkgroupCorrect)
            {
                SC_Trace.Write("MSMQ installed correctly.");

                // Create and delete queue test.
                if (_msmqPublicQueueCreated && _msmqPublicQueueDeleted)
                {
                    SC_Trace.Write("Temporary public queue successfully created and deleted.");

                    enabled = true;
                }
                else if (_msmqPublicQueueCreated)
                {
                    // A queue that was created but could not be deleted still sets enabled to
                    // true; the delete failure reaches the user only through _failureReason in the
                    // pass view.
                    SC_Trace.Write("Temporary public queue '{0}' created.", _actualQueue);

                    if (!_msmqPublicQueueDeleted)
                    {
                        SC_Trace.Write("Temporary public queue '{0}' not deleted.", _actualQueue);

                        enabled = true;
                    }
                }
                else
                {
                    SC_Trace.Write("Temporary public queue '{0}' not created.", _actualQueue);

                    enabled = false;
                }

            }
            else
            {
                SC_Trace.Write("MSMQ not installed correctly.");

                enabled = false;
            }
            
            // Generate the result.
            new MyResult(this, enabled);

            SC_Trace.WriteUnindent("End MessageQueueEnabled Validate.");

        }

        class MyResult : Result
        {
            public MyResult(Task parent, bool success) : base(parent, success)
            {
                // This task offers no repair button; OnRepair only re-runs validation.
                CanRepair = false;

                CanRepairAll = false;
                
                Initialize();
            }

            /// <summary>
            /// Generates the report item for this result.
            /// </summary>
            /// <param name="view">The view to write the result to.</param>
            public override void GenerateView(IDataView view)
            {
                base.GenerateView(view);

                MessageQueueEnabled parent = (MessageQueueEnabled)Parent;

                // Text for result view based upon the test
                if (IsSuccess)
                {
                    // Set the passed text.
                    string _queueDeletedFailureReason = string.Empty;

                    // If the queue must be deleted has been deleted, set the appropriate text.
                    if (parent._msmqPublicQueueDeleted)
                    {
                        // When the queue was not deleted, the pass text is formatted with an empty
                        // string in this slot.
                        _queueDeletedFailureReason = TaskResources.MessageQueue_QueueDeleted;
                    }

                    view.CreateText(Properties.Resources.Line1Pass).ForeColor = Color.Green;

                    view.CreateText(String.Format(TaskResources.MessageQueue_Pass, parent._actualQueue, _queueDeletedFailureReason));

                    // Print out the failureReason if the queue has not been deleted.
                    if (!String.IsNullOrEmpty(parent._failureReason))
                    {
                        view.CreateText(parent._failureReason).ForeColor = Color.Red;
                    }
                }
                else
                {
                    //Set the Checklist Result title.
                    if (IsWarning)
                    {
                        view.CreateText(Properties.Resources.Line1Warning).ForeColor = Color.OrangeRed;
                    }
                    else
                    {
                        view.CreateText(Properties.Resources.Line1Fail).ForeColor = Color.Red;
                    }

                    // All install checks passed, so the failure came from the queue create test
                    // and _failureReason holds the exception text.
                    if (parent._msmqInstallCorrect && parent._msmqADIntegrationInstalled && parent._msmqWorkgroupCorrect)
                    {
                        view.CreateText(String.Format(TaskResources.MessageQueue_Fail, parent._actualQueue));

                        view.CreateText(parent._failureReason).ForeColor = Color.Red;
                    }
                    else
                    {
                        // The install-incorrect message is shown only when AD integration is
                        // present; without AD integration only the missing-integration message
                        // appears.
                        if (parent._msmqADIntegrationInstalled)
                        {
                            view.CreateText(TaskResources.MessageQueue_ADIntegrationInstalled).ForeColor = Color.Green;

                            if (!parent._msmqInstallCorrect)
                            {
                                view.CreateText(TaskResources.MessageQueue_InstallNotCorrect).ForeColor = Color.Red;
                            }
                        }
                        else
                        {
                            view.CreateText(TaskResources.MessageQueue_ADIntegrationNotInstalled).ForeColor = Color.Red;
                        }

                        if (!parent._msmqWorkgroupCorrect)
                        {
                            view.CreateText(TaskResources.MessageQueue_WorkgroupNotCorrect).ForeColor = Color.Red;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Repair is basically re-validating.
        /// </summary>
        protected override void OnRepair()
        {
            Validate();
        }

        /// <summary>
        /// Loads our config.
        /// </summary>
        /// <param name="element">_config element.</param>
        /// <param name="mgr">XmlNamespaceManager.</param>
        protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
        {
            base.OnLoad(element, mgr);
            // The queue name is read on each validation through the resolver's string conversion,
            // not here.
            _queueName = new Resolver((XmlAttribute)element.SelectSingleNode("@name"));
        }

        /// <summary>
        /// Reads the registry from the local machine.
        /// </summary>
        /// <param name="Path">Path to the registry key.</param>
        /// <param name="Key">Registry key value to return.</param>
        /// <returns>Value of the registry key.</returns>
        private string ReadLocalMachine(string Path, string Key)
        {
            SC_Trace.WriteIndent("Start ReadLocalMachine");

            string registryValue = string.Empty;

            // Try to open the local machine registry subkey and get the Key path
            try
            {
                SC_Trace.Write("Open sub key {0} under path {1}.", Key, Path);

                // The opened subkey is not disposed here.
                RegistryKey localMachine = Registry.LocalMachine;

                RegistryKey sub = localMachine.OpenSubKey(Path);

                if (sub != null)
                {
                    object result = sub.GetValue(Key);

                    if (result != null)
                    {
                        registryValue = result.ToString();

                        SC_Trace.Write("Key {0}. Value {1}.", Key, registryValue);
                    }
                    else
                    {
                        SC_Trace.Write("Key: {0}. Value: null.", Key);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, for example denied access, yields an empty string just like a
                // missing key, so callers cannot tell the two apart.
                registryValue = string.Empty;

                SC_Trace.Write("Can not open sub key {0} under path {1}. Exception Message: {2}", Key, Path, ex.Message);
            }

            SC_Trace.WriteUnindent("End ReadLocalMachine");

            return registryValue;
        }
    }
}
