/*
 * Chooses between the Exchange2007 and Exchange2010 lookups for storage groups, mailbox databases,
 * web service virtual directories and mail servers, and probes a URL with a minimal Exchange Web
 * Services request. The 2007 lookup runs only when the caller says 2007 is present, and the 2010
 * lookup is the fallback whenever that yields nothing.
 */
using System.Collections.Generic;

namespace SourceCode.Install.Common.Classes
{
	public class Exchange
	{
		public static List<string> GetStorageGroup(string server, string domainController)
		{
			return Exchange2007.GetStorageGroup(server, domainController);
		}

		public static List<string> GetMailboxDatabase(string storageGroup, string domainController, bool bExchange2007, string server)
		{
			var returnVals = new List<string>();

			if (bExchange2007)
			{
				returnVals = Exchange2007.GetMailboxDatabase(storageGroup, domainController);
			}

			// The 2010 lookup runs whenever the list is still empty, both when bExchange2007 is
			// false and when the 2007 lookup found no databases.
			if (returnVals.Count == 0)
			{
				returnVals = Exchange2010.GetMailboxDatabase(server, domainController);
			}
			return returnVals;
		}

		public static string GetWebServiceVirtualDirectory(bool bExchange2007, string server)
		{
			string returnVal = string.Empty;

			if (bExchange2007)
			{
				returnVal = Exchange2007.GetWebServiceVirtualDirectory();
			}

			//If 2007 is false then try the 2010 lookup
			//This is because they can co-exist on the same machine
			if (string.IsNullOrEmpty(returnVal))
			{
				returnVal = Exchange2010.GetWebServiceVirtualDirectory(server);
			}

			return returnVal;
		}

		public enum ExchangeVersion
		{ 
			EXCH2007,
			EXCH2010,
		}

		public static Dictionary<string, ExchangeVersion> GetMailServers(string domain, string server, ExchangeVersion exchVersion)
		{
			switch (exchVersion)
			{
				case ExchangeVersion.EXCH2007:
					return Exchange2007.GetMailServers(domain);

				case ExchangeVersion.EXCH2010:
					return Exchange2010.GetMailServers(server, domain);
			}

			// Any other enum value, such as one cast from an integer, gives an empty dictionary.
			return new Dictionary<string, ExchangeVersion>();
		}

		/// <summary>
		/// Attempts to determine whether or not the provided URL is an Exchange server.
		/// </summary>
		/// <param name="ewsUrl">The URL to test.</param>
		/// <returns>Returns true if the URL responds like an Exchange server, otherwise false.</returns>
		public static bool IsExchangeServer(string ewsUrl)
		{
			// Authenticates with the credentials of the current process identity.
			var exchangeService = new SourceCode.Install.Common.ExchangeWeb.ExchangeServiceBinding()
										{
											UseDefaultCredentials = true,
											Url = ewsUrl,
											RequestServerVersionValue = new SourceCode.Install.Common.ExchangeWeb.RequestServerVersion()
										};

			try
			{
				// Make a simple call to the service to determine if it's an exchange Web Service.
				exchangeService.GetFolder(new SourceCode.Install.Common.ExchangeWeb.GetFolderType()
				{
					FolderShape = new SourceCode.Install.Common.ExchangeWeb.FolderResponseShapeType() { BaseShape = SourceCode.Install.Common.ExchangeWeb.DefaultShapeNamesType.IdOnly },
					FolderIds = new SourceCode.Install.Common.ExchangeWeb.BaseFolderIdType[]{new SourceCode.Install.Common.ExchangeWeb.DistinguishedFolderIdType(){Id = SourceCode.Install.Common.ExchangeWeb.DistinguishedFolderIdNameType.inbox}}
				});
			}
			catch
			{
				// Any failure, whether network, authentication or a reply that is not a valid web
				// service response, counts as not Exchange; the content of a successful reply is
				// never examined.
				return false;
			}

			return true;
		}
	}
}
