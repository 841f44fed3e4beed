/*
 * Renders a list of successes as a syndication feed titled Successes, with one entry per item in
 * list order. It applies the same category and timestamp handling as the failure collection.
 */
#region Imports

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;
using System.Xml.Serialization;

#endregion

namespace SourceCode.Forms.Controls.Web.ControlPack.Service.FrameWork
{
    [XmlRoot(ElementName = "BatchSuccessCollection", Namespace = "http://schemas.k2.com/framework/d1")]
    [CollectionDataContract(Name = "SuccessCollection", Namespace = "http://schemas.k2.com/framework/d1")]
    public class SuccessCollection : Collection<Success>, IConvertible<SyndicationFeed>
    {
        #region Public Methods (1) 

        public void ConvertInto(ref SyndicationFeed targetObject)
        {
            // Replaces the caller's feed reference and reads the link from the current web
            // request, so it needs an active WCF web operation context.
            targetObject = new SyndicationFeed("Successes", "Successes", WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri, from x in this select K2Convert.ConvertToSyndicationItem<Success>(x));
            targetObject.Categories.Add(new SyndicationCategory("Service Infrastructure"));
            targetObject.LastUpdatedTime = DateTimeOffset.Now;
        }

        #endregion Public Methods 
    }
}
