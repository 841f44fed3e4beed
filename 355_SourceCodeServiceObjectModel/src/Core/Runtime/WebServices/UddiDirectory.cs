using System;
using System.Collections;
using System.Text.RegularExpressions;
using Microsoft.Uddi;
using Microsoft.Uddi.Api;
using Microsoft.Uddi.Service;
using Microsoft.Uddi.Binding;

namespace SourceCode.ServiceObjectModel.Core.Runtime.WebServices
{	
	public class UddiDirectory
	{
		public UddiDirectory()
		{
		}

		/// <summary>
		/// Sets static Inquire settings, so every UddiDirectory in the process shares the last URL
		/// given.
		/// </summary>
		public UddiDirectory(String Url)
		{
			Microsoft.Uddi.Inquire.Url = Url;
			Microsoft.Uddi.Inquire.AuthenticationMode = AuthenticationMode.WindowsAuthentication;
		}

		/// <summary>
		/// Name is not used. The query is sent with no criteria.
		/// </summary>
		public ServiceList GetServices(string Name)
		{
            return new FindService().Send();
		}

		public ArrayList GetServiceDescriptionUrls(string Key)
		{
			ArrayList descriptions = new ArrayList();
			GetServiceDetail _GetServiceDetail = new GetServiceDetail();
			_GetServiceDetail.ServiceKeys.Add(Key);
			BusinessServiceList _BusinessServiceList = _GetServiceDetail.Send().BusinessServices;

			foreach (BusinessService _BusinessService in _BusinessServiceList)
			{
				foreach (BindingTemplate _BindingTemplate in _BusinessService.BindingTemplates)
				{
					String _Url = _BindingTemplate.AccessPoint.Text.ToString();
                    
                    //	Is it really an Url?
					Regex _RegEx = new Regex(@"^(http|https|ftp)://");
					if (_RegEx.Matches(_Url).Count > 0)
					{
						descriptions.Add(_Url);
					}
				}
			}

			return descriptions;
		}
	}

}
