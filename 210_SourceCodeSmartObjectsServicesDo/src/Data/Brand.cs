/*
 * Plain data holders for a brand listing: a list of Brand entries plus the default brand ids for
 * senders and recipients.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.DocuSign.Data
{
	public class BrandsInfo
	{
		public List<Brand> Brands { get; set; }
		public string RecipientBrandIdDefault { get; set; }
		public string SenderBrandIdDefault { get; set; }
	}

	public class Brand
	{
		public string BrandCompany { get; set; }
		public string BrandId { get; set; }
		public string BrandName { get; set; }
	}
}
