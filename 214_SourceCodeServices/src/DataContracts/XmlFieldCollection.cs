/*
 * Maps workflow XML fields to and from the service contract and renders them as a syndication
 * feed. FromApi filters the fields from the workflow client by the configured inclusion rules.
 * ToApi writes values back onto existing fields matched by name. ConvertInto builds a feed whose
 * link comes from the current web request.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;
using System.Xml.Serialization;
using SourceCode.Services.Configuration;
using SourceCode.Workflow.Client;

namespace SourceCode.Services.DataContracts
{
	/// <summary>
	/// A collection of <see cref="XmlField"/> instances.
	/// </summary>
	[XmlRoot(ElementName = "XmlFieldCollection", Namespace = "http://schemas.k2.com/process/d1")]
	[CollectionDataContract(Name = "XmlFieldCollection", ItemName = "XmlField", Namespace = "http://schemas.k2.com/process/d1")]
	public class XmlFieldCollection : Collection<XmlField>, IConvertible<SyndicationFeed>
	{
		public static XmlFieldCollection FromApi(XmlFields xmlFields)
		{
			XmlFieldCollection result = new XmlFieldCollection();
			foreach (SourceCode.Workflow.Client.XmlField field in xmlFields)
			{
				if (field != null)
				{
					// A hidden field is kept only when configuration includes hidden fields, and
					// it must then also pass the category check.
					if (field.Hidden == false || ServicesConfigurationSection.Current.Inclusions.HiddenFields)
					{
						if (ServicesConfigurationSection.Current.Inclusions.ShouldInclude(field.Category))
						{
							XmlField addThis = new XmlField { Name = field.Name, Value = field.Value };
							result.Add(addThis);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// To the API.
		/// </summary>
		/// <param name="xmlFields">The XML fields.</param>
		internal void ToApi(XmlFields xmlFields)
		{
			// Names are the lookup key, so two API fields sharing a name make Dictionary.Add throw
			// ArgumentException before any value is written.
			Dictionary<string, SourceCode.Workflow.Client.XmlField> dataFieldCache = new Dictionary<string, SourceCode.Workflow.Client.XmlField>(xmlFields.Count);
			foreach (SourceCode.Workflow.Client.XmlField df in xmlFields)
			{
				if (df != null)
				{
					dataFieldCache.Add(df.Name, df);
				}
			}

			// Null entries in this collection are skipped.
			foreach (XmlField f in this)
			{
				if (f != null)
				{
					SourceCode.Workflow.Client.XmlField apifield;
					if (dataFieldCache.TryGetValue(f.Name, out apifield))
					{
						apifield.Value = f.Value;
					}
					else
					{
						// An unknown name aborts the loop, but fields matched earlier in this
						// collection have already had their values changed.
						throw new System.InvalidOperationException(String.Format(CultureInfo.CurrentCulture, Properties.Resources.DataFieldNotFound, f.Name));
					}
				}
			}
		}

		/// <summary>
		/// Converts the current instance of <see cref="SyndicationFeed"/> into a new instance.
		/// </summary>
		/// <param name="targetObject">The target object to convert into.</param>
		public void ConvertInto(ref SyndicationFeed targetObject)
		{
			// Needs a current WebOperationContext with a matched URI template.
			targetObject = new SyndicationFeed("XML Fields", "XML Fields",
				WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri,
				this.Select(x => x.ConvertToSyndicationItem()));

			targetObject.Categories.Add(new SyndicationCategory("Process Data"));
			targetObject.LastUpdatedTime = DateTimeOffset.Now;
		}
	}
}
