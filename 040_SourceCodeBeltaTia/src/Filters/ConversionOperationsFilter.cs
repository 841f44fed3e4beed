/*
 * Rewrites the Swagger description of two conversion endpoints and leaves every other operation as
 * generated. For ConvertAndImportWorkflows and HealthCheck it forces JSON response types and
 * clears the request types. It then sets a localized summary and description and a fixed response
 * table whose 200 schema is registered through the schema registry. The conversion upload also
 * accepts multipart/form-data and gets a hand-written parameter list describing its form fields
 * and query values.
 */
using Swashbuckle.Swagger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Description;

namespace SourceCode.BeltaTia.Filters
{
    public class ConversionOperationsFilter : IOperationFilter
    {
        public void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription)
        {
            // Matching is by exact, case-sensitive operationId.
            if (operation.operationId != "ConvertAndImportWorkflows" &&
                operation.operationId != "HealthCheck")
            {
                return;
            }

            // Set produces
            if (operation.produces == null)
            {
                operation.produces = new List<string>();
            }
            // Clearing after the null check replaces any generated media types instead of
            // appending to them, so the list ends up as exactly the two JSON types.
            operation.produces.Clear();
            operation.produces.Add("application/json");
            operation.produces.Add("text/json");

            // Set consumes
            if (operation.consumes == null)
            {
                operation.consumes = new List<string>();
            }
            // This stays empty for HealthCheck; only the conversion branch adds a media type back.
            operation.consumes.Clear();

            // The media-type setup above is shared, and from here each operation id gets its own
            // texts and responses.
            if (operation.operationId == "HealthCheck")
            {
                operation.summary = Resources.Conversion.HealthCheckSummary;
                operation.description = Resources.Conversion.HealthCheckDescription;

                // The whole response dictionary is replaced, so any response codes generated from
                // the action are dropped. GetOrRegister adds the model to the definitions, which
                // is why its name must also appear in the allowed-models filter.
                operation.responses = new Dictionary<string, Response>
                {
                    ["200"] = new Response
                    {
                        description = "OK",
                        schema = schemaRegistry.GetOrRegister(typeof(Conversion.Models.HealthCheckResponse))
                    },
                    ["500"] = new Response { description = Resources.Conversion.InternalServerErrorResponse },
                    ["415"] = new Response { description = Resources.Conversion.UnsupportedMediaTypeResponse }
                };
            }
            else if (operation.operationId == "ConvertAndImportWorkflows")
            {
                operation.summary = Resources.Conversion.UploadAndConvertSummary;
                operation.description = Resources.Conversion.UploadAndConvertDescription;

                // Same replacement as for HealthCheck, with an extra 400 response for bad
                // requests.
                operation.responses = new Dictionary<string, Response>
                {
                    ["200"] = new Response
                    {
                        description = "OK",
                        schema = schemaRegistry.GetOrRegister(typeof(Conversion.Models.ConversionResponse))
                    },
                    ["400"] = new Response { description = Resources.Conversion.BadRequestResponse },
                    ["500"] = new Response { description = Resources.Conversion.InternalServerErrorResponse },
                    ["415"] = new Response { description = Resources.Conversion.UnsupportedMediaTypeResponse }
                };

                // Add multipart/form-data to consumes
                operation.consumes.Add("multipart/form-data");

                // Add parameter descriptions
                if (operation.parameters == null)
                {
                    operation.parameters = new List<Parameter>();
                }

                // Add files parameter
                operation.parameters = new[]
                {
                    new Parameter
                    {
                        // The array replaces the generated parameter list outright. Selection and
                        // context are JSON text sent as form fields, while host and action are
                        // query values limited to their enum lists. The allowed values for action
                        // are the member names of WorkflowSaveAction read at runtime, so adding a
                        // member there updates the document.
                        name = "files",
                        description = Resources.Conversion.UploadAndConvertFileParameter,
                        @in = "formData",
                        required = true,
                        type = "file",
                        collectionFormat = "multi"
                    },
                    new Parameter
                    {
                        name = "selection",
                        description = Resources.Conversion.UploadAndConvertSelectionParameter,
                        @in = "formData",
                        required = false,
                        type = "string",
                        format = "json"
                    },
                    new Parameter
                    {
                        name = "context",
                        description = Resources.Conversion.UploadAndConvertContextParameter,
                        @in = "formData",
                        required = false,
                        type = "string",
                        format = "json"
                    },
                    new Parameter
                    {
                        name = "host",
                        description = Resources.Conversion.UploadAndConvertHostParameter,
                        @in = "query",
                        required = false,
                        type = "string",
                        @enum = new[] { "standAlone", "smartForms", "sharePoint" }
                    },
                    new Parameter
                    {
                        name = "catId",
                        description = Resources.Conversion.UploadAndConvertCatIdParameter,
                        @in = "query",
                        required = false,
                        type = "integer",
                    },
                    new Parameter
                    {
                        name = "path",
                        description = Resources.Conversion.UploadAndConvertPathParameter,
                        @in = "query",
                        required = false,
                        type = "string",
                    },
                    new Parameter
                    {
                        name = "action",
                        description = Resources.Conversion.UploadAndConvertActionParameter,
                        @in = "query",
                        required = false,
                        type = "string",
                        @enum = Enum.GetNames(typeof(Enums.WorkflowSaveAction)).Cast<object>().ToList()
                    }
                };
            }
        }
    }
}
