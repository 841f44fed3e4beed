/*
 * Copies caller-supplied workflow instance values onto an existing process instance, changing it
 * in place and returning that same object. Folio, priority and duration override only when given.
 * Data fields are copied only into fields the destination already has. XML fields are copied by
 * name, or, when either side has none, filled from item references.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Workflow.Interfaces;
using SourceCode.Web.Api.Workflow.Models;
using SourceCode.Web.Api.Workflow.Resources;

namespace SourceCode.Web.Api.Workflow.Extensions
{
    public static class IUserDefinedWorkflowInstanceExtensions
    {
        public static IProcessInstance MapIUserDefinedWorkflowInstanceToIProcessInstance(
            this IUserDefinedWorkflowInstance instance, IProcessInstance processInstance)
        {
            IUserDefinedWorkflowInstance source = instance;
            IProcessInstance destination = processInstance;

            destination.Folio = source.Folio ?? destination.Folio;
            // A duration of 0 or less counts as not given, so the destination keeps its value.
            destination.ExpectedDuration = source.ExpectedDuration > 0
                ? source.ExpectedDuration
                : destination.ExpectedDuration;
            destination.Priority = source.Priority ?? destination.Priority;

            // Source data fields with no same-named destination field are skipped. Each matched
            // value is unwrapped from a JValue, so it must be a JSON scalar.
            if (source.DataFields != null && source.DataFields.HasValues)
                foreach (var field in source.DataFields.Properties()
                    .Where(field => destination.DataFields.Any(p => p.Name.Equals(field.Name, StringComparison.InvariantCulture))))
                    destination.DataFields[field.Name].Value = ((JValue) field.Value).Value;

            // Item references are the only XML input here. References without any destination XML
            // fields give a 400 Bad Request.
            if (source.XmlFields == null || !source.XmlFields.Any() || destination.XmlFields == null)
            {
                var itemReferences = source.ItemReferences == null
                    ? null
                    : Models.Profiles.Common.ToItemReferences(source.ItemReferences);
                if (itemReferences == null)
                    return destination;
                if (destination.XmlFields == null)
                    throw new ApiException(HttpResponses.ItemReferenceNoXmlFields, HttpStatusCode.BadRequest);
                Models.Profiles.Common.ConvertIEnumerableIItemReferenceToIXmlFields(itemReferences, destination.XmlFields);
                return destination;
            }

            {
                // The loop variable is the source field, so a same-named destination field
                // receives the source value. Unmatched fields on either side stay untouched.
                foreach (var xmlField in from xmlField in destination.XmlFields.Cast<IXmlField>()
                    .Where(xmlField => source.XmlFields.Exists(z => z.Name.Equals(xmlField.Name)))
                    let srcXmlField = source.XmlFields.FirstOrDefault(s => s.Name == xmlField.Name)
                    where srcXmlField != null
                    select srcXmlField)
                    destination.XmlFields[xmlField.Name].Value = xmlField.Value;

                Models.Profiles.Common.UpdateXmlFieldItemReferences(source, destination);

                return destination;
            }
        }
    }
}
