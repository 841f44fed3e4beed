/*
 * Groups a SmartObject's name, display name and a string-to-string method dictionary, with the
 * name marked by Key as the entity identity.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
namespace SmartObjectService.Web.Models
{
	public class SmartObjectMethodList
	{
		[Key]
		public string SmartObjectName { get; set; }
		public string SmartObjectDisplayName { get; set; }
		public IDictionary<string,string> SmartObjectMethods { get; set; }
	}
}
