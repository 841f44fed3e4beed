/*
 * Holds a service named in an XML element together with the action it should receive. DoAction
 * carries out that action when the caller's current phase matches it. IIS is handled by a full
 * reset, and every other name goes to the Services helper.
 */
using System;
using System.Xml;
using SourceCode.Install.Common.Helpers;

namespace SourceCode.Install.Common.Classes
{
    public class Service
    {
        public string Name;
        public ServiceAction Action;

        public Service(XmlNode node)
        {
            Name = node.Attributes["name"].Value;
            Action = (ServiceAction)System.Enum.Parse(typeof (ServiceAction), node.Attributes["action"].Value);
        }

        public void DoAction(ServiceAction currentAction)
        {
            try
            {
                // A Restart service acts in both the stop and the start phase, so calling DoAction
                // with Stop and then Start restarts it. Other services act only in their own
                // phase.
                if (currentAction == Action || Action == ServiceAction.Restart)
                {
                    switch (Name)
                    {
                        // IIS is reset rather than stopped or started, so a Restart entry for IIS
                        // is reset once in each phase.
                        case "IIS":
                            IISController.IISReset();
                            break;
                        default:
                            // Passing Restart as the current phase does nothing for ordinary
                            // services, because only Stop and Start are acted on here.
                            if (currentAction == ServiceAction.Stop)
                            {
                                Services.StopService(Name);
                            }

                            if (currentAction == ServiceAction.Start)
                            {
                                // The start is given 60 seconds to complete.
                                Services.StartService(Environment.MachineName, Name, new TimeSpan(0, 0, 60));
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so one bad service does not stop the caller's
                // loop over the others.
                SC_Trace.Write("Unable to do action: {0}", ex.ToString());
            }
        }
    }
}
