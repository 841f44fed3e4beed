/*
 * Marks one successful item by its ID and renders it as a feed entry. The entry's title and
 * summary are both the fixed word Success, stamped with the current time, and the ID is written
 * with the invariant culture.
 */
#region Imports

using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.Xml.Serialization;

#endregion

namespace SourceCode.Forms.Controls.Web.ControlPack.Service.FrameWork
{
	[XmlRoot(ElementName = "Success", Namespace = "http://schemas.k2.com/framework/d1")]
	[DataContract(Name = "SuccessResult", Namespace = "http://schemas.k2.com/framework/d1")]
	public class Success : IConvertible<SyndicationItem>
	{
		#region Properties (1) 

		[XmlAttribute(AttributeName = "ID")]
		[DataMember(Name = "ID")]
		public int ID { get; set; }

		#endregion

		#region Public Methods (1) 

		/// <summary>
		/// The caller must supply a non-null item, which is filled in place.
		/// </summary>
		public void ConvertInto(ref SyndicationItem targetObject)
		{
			targetObject.Title = new TextSyndicationContent("Success");
			targetObject.Id = ID.ToString(CultureInfo.InvariantCulture);
			targetObject.LastUpdatedTime = targetObject.PublishDate = DateTimeOffset.Now;
			targetObject.Summary = new TextSyndicationContent("Success");
		}

		#endregion
	}
}
