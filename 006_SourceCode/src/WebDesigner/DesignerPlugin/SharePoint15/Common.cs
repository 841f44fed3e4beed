/*
 * Builds a WCF basic HTTP binding with the given security mode and the largest allowed buffer and
 * message sizes.
 */
using System;
using System.ServiceModel;

namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15
{
	public class Common
	{
		public static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
		{
			BasicHttpBinding binding = new BasicHttpBinding(securityMode)
			{
				MaxBufferSize = int.MaxValue,
				MaxReceivedMessageSize = 2147483647,
			};

			// The timeouts range from 21 minutes for sending to 59 minutes for closing.
			binding.CloseTimeout = new TimeSpan(0, 59, 0);
			binding.OpenTimeout = new TimeSpan(0, 53, 0);
			binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
			binding.SendTimeout = new TimeSpan(0, 21, 0);

			binding.Security.Mode = securityMode;

			return binding;
		}
	}
}
