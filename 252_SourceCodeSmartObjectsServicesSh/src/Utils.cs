/*
 * Static helpers for building SharePoint credentials from a Configuration, joining URL paths,
 * attaching an SSL certificate to a SOAP proxy, and reading SharePoint field values.
 */
using System;
using System.Net;
using SourceCode.Workflow.Common.SharePoint;
using SourceCode.Workflow.Common.Authentication;
using System.Web.Services.Protocols;

namespace SourceCode.SmartObjects.Services.SharePointFunctions
{
	class Utils
	{
		/// <summary>
		/// Explicit user name and password are used only when impersonation is off and a security
		/// provider is set. Both other cases use the default ADCredentials lookup for the site.
		/// </summary>
		static internal CredentialCache GetCredentials(Configuration config, string SharePointSiteURL)
		{
			if (config.Impersonate)
			{
				return new ADCredentials().GetCredentials(SharePointSiteURL);
			}
			else
			{
				if (config.SecurityProvider == "")
				{
					return new ADCredentials().GetCredentials(SharePointSiteURL);
				}
				else
				{
					return new ADCredentials().GetCredentials(SharePointSiteURL, config.UserName, config.Password);
				}
			}
		}

		static internal string CombinePaths(string a, string b)
		{
			string complete = a;

			if (!complete.EndsWith("/"))
			{
				complete += "/";
			}

			complete += b;

			return complete;
		}

		static internal void GetCertificateForSsl(HttpWebClientProtocol proxy, Configuration configuration)
		{
			ProxyCertification proxyCertification =
				 new ProxyCertification(configuration.ConnectionString);
			proxyCertification.GetCertificateForSsl(proxy);
		}

		/// <summary>
		/// Drops everything up to and including the first ";#", so "5;#Name" becomes "Name". The
		/// index must be above zero, so a string that starts with ";#" is returned unchanged.
		/// </summary>
		static internal string ResolveComplexProperty(string s)
		{
			if (s.IndexOf(";#") > 0)
			{
				return s.Substring(s.IndexOf(";#") + 2);
			}
			return s;
		}

		static internal bool IsUserOrLookupField(SourceCode.SharePoint.WebServices.K2SPField fieldItem)
		{
			// The type name is upper-cased before comparing, so "User", "Lookup" and "LookupMulti"
			// match in any case.
			if (fieldItem.Type.ToUpper() == "USER" ||
				fieldItem.Type.ToUpper() == "LOOKUP" ||
				fieldItem.Type.ToUpper() == "LOOKUPMULTI")
			{
				return true;
			}
			return false;
		}
	}
}
