/*
 * Asks the local WMI namespace root\MicrosoftNLB for MicrosoftNLB_Node instances to tell whether
 * this machine takes part in Network Load Balancing. Each method connects, queries all nodes and
 * checks one property. Any exception, such as a missing namespace, and a scope that fails to
 * connect both give false.
 */
using System;
using System.Linq;
using System.Management;
namespace SourceCode.Install.Common
{
	public class NLB
	{
		public  bool IsLoadBalencedIPAddress(string _IP)
		{
			try
			{
				ManagementScope theScope = new ManagementScope(@"\\localhost\root\MicrosoftNLB");
				theScope.Connect();
				if (theScope.IsConnected)
				{
					ObjectQuery theQuery = new ObjectQuery("select * from MicrosoftNLB_Node");
					ManagementObjectSearcher myMOS = new ManagementObjectSearcher(theScope, theQuery);
					foreach (ManagementObject objWMI in myMOS.Get())
					{
						if (objWMI.GetPropertyValue("Name").ToString().StartsWith(_IP))
							return true;
					}
					return false;
				}
			}
			catch (Exception)
			{				
				return false;
			}
			return false;
		}

		/// <summary>
		/// Same query and prefix test on Name as IsLoadBalencedIPAddress.
		/// </summary>
		public  bool IsLoadBalencedNode(string _IP)
		{
            try
            {
                ManagementScope theScope = new ManagementScope(@"\\localhost\root\MicrosoftNLB");
                theScope.Connect();
                if (theScope.IsConnected)
                {
                    ObjectQuery theQuery = new ObjectQuery("select * from MicrosoftNLB_Node");
                    ManagementObjectSearcher myMOS = new ManagementObjectSearcher(theScope, theQuery);
                    foreach (ManagementObject objWMI in myMOS.Get())
                    {
                        if (objWMI.GetPropertyValue("Name").ToString().StartsWith(_IP))
                            return true;
                    }
                    return false;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

		/// <summary>
		/// Determine if LoadBalencedNode
		/// </summary>
		/// <returns></returns>
		public  bool IsLoadBalencedNode()
		{
            try
            {
                ManagementScope theScope = new ManagementScope(@"\\localhost\root\MicrosoftNLB");
                theScope.Connect();
                if (theScope.IsConnected)
                {
                    ObjectQuery theQuery = new ObjectQuery("select * from MicrosoftNLB_Node");
                    ManagementObjectSearcher myMOS = new ManagementObjectSearcher(theScope, theQuery);
                    foreach (ManagementObject objWMI in myMOS.Get())
                    {
                        // MS Clustered Node has a Dedictated IP Address
                        if (!string.IsNullOrEmpty(objWMI.GetPropertyValue("DedicatedIPAddress").ToString()))
                            return true;
                    }
                    return false;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }
    }
}
