/*
 * Converts a placeholder value pair between separate typed properties and JSON text, as a
 * SmartObject service object. DescribeServiceObject builds the schema: eight properties, then five
 * methods whose input, return and required lists come from three helpers that switch on the method
 * name. At run time Execute dispatches on ServiceMethodName. The serialize paths read the field
 * inputs into the VP model and write JSON into Serialized_Item or Serialized_Array. The
 * deserialize paths parse that JSON and add one result row per pair. Each run method calls
 * InitResultTable before adding rows and BindPropertiesToResultTable after them.
 */
#region Namespaces.

using System.Data;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.AssureSign.Extensions;
using SourceCode.SmartObjects.Services.AssureSign.Interfaces;
using SourceCode.SmartObjects.Services.AssureSign.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VP = SourceCode.SmartObjects.Services.AssureSign.Models.PlaceholderValuePair;

#endregion

namespace SourceCode.SmartObjects.Services.AssureSign.ServiceObjects
{
    internal class PlaceholderValuePair : ServiceObjectBase
    {
        /// <summary>
        /// Shared by the serialize paths, so members that are null or equal to their type's default
        /// are left out of the JSON output; an input that was never set does not appear as an
        /// explicit null.
        /// </summary>
        private readonly JsonSerializerSettings serializerSettings = new JsonSerializerSettings()
                                                                     {
                                                                         DefaultValueHandling =
                                                                             DefaultValueHandling.Ignore,
                                                                         NullValueHandling = NullValueHandling.Ignore
                                                                     };

        internal const string ServiceObjectName = "PlaceholderValuePair";
        /// <summary>
        /// These names serve as SmartObject property names and as the case labels in
        /// GetValuePairFromExecution and GetValuePairDataRow, so renaming one must keep all of
        /// these uses in step.
        /// </summary>
        private const string PropName = "name";
        private const string PropInherited = "inherited";
        private const string PropValue = "value";
        private const string PropValues = "values";
        private const string PropFiles = "files";
        private const string PropOverlayStartPage = "overlayStartPage";

        public PlaceholderValuePair(ServiceObject svcServiceObject, IServiceContext settings, IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshalling) : base(svcServiceObject, settings, serviceMarshalling, serverMarshalling)
        {
        }

        /// <summary>
        /// Builds the service object definition that the host registers; the typeName service
        /// property records this class's full name.
        /// </summary>
        public static ServiceObject DescribeServiceObject()
        {
            ServiceObject serviceObject = new ServiceObject(ServiceObjectName);
            serviceObject.Active = true;
            serviceObject.MetaData.DisplayName = Resources.PlaceholderValuePairObject;
            serviceObject.MetaData.ServiceProperties.Add("typeName", typeof(PlaceholderValuePair).FullName);
            // Properties must exist before AddMethods runs, because the helpers it calls look each
            // property up by name in svcObj.Properties.
            AddProperties(serviceObject);
            AddMethods(serviceObject);
            serviceObject.Version = "2.0";
            return serviceObject;
        }

        /// <summary>
        /// Creates five methods and tags each with the Serialization methodType; each method's
        /// property lists come from the three switch helpers below.
        /// </summary>
        private static void AddMethods(ServiceObject svcObj)
        {
            // Serialize
            Method methodSerialize = svcObj.Methods.Create(new Method("Serialize"));
            methodSerialize.MetaData.DisplayName = Resources.SerializeItemMethodLabel;
            methodSerialize.MetaData.Description = Resources.SerializeItemMethodDescription;
            methodSerialize.Type = MethodType.Read;
            methodSerialize.Validation = GetRequiredProperties(svcObj, "Serialize");
            methodSerialize.InputProperties = GetInputProperties(svcObj, "Serialize");
            methodSerialize.ReturnProperties = GetReturnProperties(svcObj, "Serialize");
            methodSerialize.MetaData.ServiceProperties.Add("methodType", "Serialization");

            // Deserialize
            Method methodDeserialize = svcObj.Methods.Create(new Method("Deserialize"));
            methodDeserialize.MetaData.DisplayName = Resources.DeserializeItemMethodLabel;
            methodDeserialize.MetaData.Description = Resources.DeserializeItemMethodDescription;
            methodDeserialize.Type = MethodType.Read;
            methodDeserialize.Validation = GetRequiredProperties(svcObj, "Deserialize");
            methodDeserialize.InputProperties = GetInputProperties(svcObj, "Deserialize");
            methodDeserialize.ReturnProperties = GetReturnProperties(svcObj, "Deserialize");
            methodDeserialize.MetaData.ServiceProperties.Add("methodType", "Serialization");

            // DeserializeArray
            Method methodDeserializeArray = svcObj.Methods.Create(new Method("DeserializeArray"));
            methodDeserializeArray.MetaData.DisplayName = Resources.DeserializeArrayMethodLabel;
            methodDeserializeArray.MetaData.Description = Resources.DeserializeArrayMethodDescription;
            // DeserializeArray is a List method because it returns one row per array element; the
            // other four return a single row.
            methodDeserializeArray.Type = MethodType.List;
            methodDeserializeArray.Validation = GetRequiredProperties(svcObj, "DeserializeArray");
            methodDeserializeArray.InputProperties = GetInputProperties(svcObj, "DeserializeArray");
            methodDeserializeArray.ReturnProperties = GetReturnProperties(svcObj, "DeserializeArray");
            methodDeserializeArray.MetaData.ServiceProperties.Add("methodType", "Serialization");

            // SerializeItemToArray
            Method methodSerializeItemToArray = svcObj.Methods.Create(new Method("SerializeItemToArray"));
            methodSerializeItemToArray.MetaData.DisplayName = Resources.SerializeItemToArrayMethodLabel;
            methodSerializeItemToArray.MetaData.Description = Resources.SerializeItemToArrayMethodDescription;
            methodSerializeItemToArray.Type = MethodType.Read;
            methodSerializeItemToArray.Validation = GetRequiredProperties(svcObj, "SerializeItemToArray");
            methodSerializeItemToArray.InputProperties = GetInputProperties(svcObj, "SerializeItemToArray");
            methodSerializeItemToArray.ReturnProperties = GetReturnProperties(svcObj, "SerializeItemToArray");
            methodSerializeItemToArray.MetaData.ServiceProperties.Add("methodType", "Serialization");

            // SerializeAddItemToArray
            Method methodSerializeAddItemToArray = svcObj.Methods.Create(new Method("SerializeAddItemToArray"));
            methodSerializeAddItemToArray.MetaData.DisplayName = Resources.SerializeAddItemToArrayMethodLabel;
            methodSerializeAddItemToArray.MetaData.Description = Resources.SerializeAddItemToArrayMethodDescription;
            methodSerializeAddItemToArray.Type = MethodType.Read;
            methodSerializeAddItemToArray.Validation = GetRequiredProperties(svcObj, "SerializeAddItemToArray");
            methodSerializeAddItemToArray.InputProperties = GetInputProperties(svcObj, "SerializeAddItemToArray");
            methodSerializeAddItemToArray.ReturnProperties = GetReturnProperties(svcObj, "SerializeAddItemToArray");
            methodSerializeAddItemToArray.MetaData.ServiceProperties.Add("methodType", "Serialization");
        }

        /// <summary>
        /// Six properties mirror the model's fields; Values and Files are Text properties that
        /// carry JSON arrays. The two Memo properties hold the JSON text of a single pair and of an
        /// array.
        /// </summary>
        private static void AddProperties(ServiceObject svcObj)
        {
            svcObj.Properties.AddProperty(PropName, SoType.Text, Resources.PlaceholderNameLabel, Resources.PlaceholderNameDescription);
            svcObj.Properties.AddProperty(PropInherited, SoType.YesNo, Resources.PlaceholderInheritedLabel, Resources.PlaceholderInheritedDescription);
            svcObj.Properties.AddProperty(PropValue, SoType.Text, Resources.PlaceholderValueLabel, Resources.PlaceholderValueDescription);
            svcObj.Properties.AddProperty(PropValues, SoType.Text, Resources.PlaceholderValuesLabel, Resources.PlaceholderValuesDescription);
            svcObj.Properties.AddProperty(PropFiles, SoType.Text, Resources.PlaceholderFilesLabel, Resources.PlaceholderFilesDescription);
            svcObj.Properties.AddProperty(PropOverlayStartPage, SoType.Number, Resources.PlaceholderOverlayStartPageLabel, Resources.PlaceholderOverlayStartPageDescription);
            svcObj.Properties.AddProperty("Serialized_Item", SoType.Memo, Resources.SerializedItemLabel, Resources.SerializedItemDescription);
            svcObj.Properties.AddProperty("Serialized_Array", SoType.Memo, Resources.SerializedArrayLabel, Resources.SerializedArrayDescription);
        }

        /// <summary>
        /// Serialize methods return only the JSON column. Both deserialize methods return all six
        /// field properties. An unmatched name yields an empty collection.
        /// </summary>
        private static ReturnProperties GetReturnProperties(ServiceObject svcObj, string methodName)
        {
            ReturnProperties returnProperties = new ReturnProperties();
            switch (methodName)
            {
                case "Serialize":
                    returnProperties.Add(svcObj.Properties["Serialized_Item"]);
                    break;

                case "SerializeAddItemToArray":
                case "SerializeItemToArray":
                    returnProperties.Add(svcObj.Properties["Serialized_Array"]);
                    break;

                case "Deserialize":
                case "DeserializeArray":
                    returnProperties.Add(svcObj.Properties[PropName]);
                    returnProperties.Add(svcObj.Properties[PropInherited]);
                    returnProperties.Add(svcObj.Properties[PropValue]);
                    returnProperties.Add(svcObj.Properties[PropValues]);
                    returnProperties.Add(svcObj.Properties[PropFiles]);
                    returnProperties.Add(svcObj.Properties[PropOverlayStartPage]);
                    break;
            }
            return returnProperties;
        }

        /// <summary>
        /// SerializeItemToArray takes the same six field inputs as Serialize.
        /// SerializeAddItemToArray also takes Serialized_Array, the existing array that the new
        /// pair is appended to.
        /// </summary>
        private static InputProperties GetInputProperties(ServiceObject svcObj, string methodName)
        {
            InputProperties inputProperties = new InputProperties();
            switch (methodName)
            {
                case "Serialize":
                case "SerializeItemToArray":
                    inputProperties.Add(svcObj.Properties[PropName]);
                    inputProperties.Add(svcObj.Properties[PropInherited]);
                    inputProperties.Add(svcObj.Properties[PropValue]);
                    inputProperties.Add(svcObj.Properties[PropValues]);
                    inputProperties.Add(svcObj.Properties[PropFiles]);
                    inputProperties.Add(svcObj.Properties[PropOverlayStartPage]);
                    break;

                case "SerializeAddItemToArray":
                    inputProperties.Add(svcObj.Properties[PropName]);
                    inputProperties.Add(svcObj.Properties[PropInherited]);
                    inputProperties.Add(svcObj.Properties[PropValue]);
                    inputProperties.Add(svcObj.Properties[PropValues]);
                    inputProperties.Add(svcObj.Properties[PropFiles]);
                    inputProperties.Add(svcObj.Properties[PropOverlayStartPage]);
                    inputProperties.Add(svcObj.Properties["Serialized_Array"]);
                    break;

                case "Deserialize":
                    inputProperties.Add(svcObj.Properties["Serialized_Item"]);
                    break;

                case "DeserializeArray":
                    inputProperties.Add(svcObj.Properties["Serialized_Array"]);
                    break;
            }

            return inputProperties;
        }

        /// <summary>
        /// Name is the only required field on every serialize method, and appending also requires
        /// the existing array. Each deserialize method requires its JSON input.
        /// </summary>
        private static Validation GetRequiredProperties(ServiceObject svcObj, string methodName)
        {
            RequiredProperties requiredProperties = new RequiredProperties();
            switch (methodName)
            {
                case "Serialize":
                case "SerializeItemToArray":
                    requiredProperties.Add(svcObj.Properties[PropName]);
                    break;

                case "SerializeAddItemToArray":
                    requiredProperties.Add(svcObj.Properties[PropName]);
                    requiredProperties.Add(svcObj.Properties["Serialized_Array"]);
                    break;

                case "Deserialize":
                    requiredProperties.Add(svcObj.Properties["Serialized_Item"]);
                    break;

                case "DeserializeArray":
                    requiredProperties.Add(svcObj.Properties["Serialized_Array"]);
                    break;
            }

            return new Validation() {RequiredProperties = requiredProperties};
        }

        /// <summary>
        ///     Every Object within a derived Service Object class is dynamically instantiated into this method.
        ///     The related method executes to generate the required results.
        ///     This is to create flexibility but also separate each work fragment into a specific method.
        /// </summary>
        public override DataTable Execute()
        {
            // Both array-producing methods share ExecuteMethodSerialize(true). They differ only in
            // whether Serialized_Array is declared as an input, which decides whether there is an
            // existing array to extend.
            switch (ServiceMethodName)
            {
                case "Serialize":
                    ExecuteMethodSerialize();
                    break;

                case "Deserialize":
                    ExecuteMethodDeserialize();
                    break;

                case "DeserializeArray":
                    ExecuteMethodDeserializeArray();
                    break;

                case "SerializeItemToArray":
                case "SerializeAddItemToArray":
                    ExecuteMethodSerialize(true);
                    break;
            }

            // Holds whatever rows the chosen method added; for a method name not listed above, it
            // is returned without any rows being added here.
            return ResultTable;
        }

        /// <summary>
        /// Serializes the Client Placeholder Value Pair Definition.
        /// </summary>
        /// <param name="addToArray">If <b>True</b>, serializes the input as an Array or adds the Input to the end of an existing Array. If <b>False</b> - Serializes the input as a Single Object.</param>
        private void ExecuteMethodSerialize(bool addToArray = false)
        {
            // The new pair is built first, so a bad field input is reported before any existing
            // array is parsed.
            VP valuePair = GetValuePairFromExecution();
            string serializedVp;
            if (addToArray)
            {
                List<VP> valuePairs = new List<VP>();
                // A missing or empty Serialized_Array is treated as a new array, so the result
                // holds only the new pair.
                if (!string.IsNullOrEmpty(this.Properties.TryGetValue<string>("Serialized_Array")))
                {
                    try
                    {
                        // JArray.Parse fails on malformed JSON and on JSON whose top level is not
                        // an array. Its exceptions derive from JsonException, so they are reported
                        // through ThrowHelper with the array error text.
                        VP[] existingPairs = JArray.Parse(this.Properties.TryGetValue<string>("Serialized_Array")).ToObject<VP[]>();
                        if (existingPairs.Count() > 0)
                        {
                            valuePairs.AddRange(existingPairs);
                        }
                    }
                    catch (JsonException)
                    {
                        ThrowHelper.ThrowGenericException(string.Format(Errors.InvalidArrayJsonFormatException, "Serialized_Array", Resources.PlaceholderValuePairObject));
                    }
                }
                // The new pair goes after the existing ones. For example, an existing array
                // holding pair A plus input name B gives A followed by B.
                valuePairs.Add(valuePair);
                serializedVp = JsonConvert.SerializeObject(valuePairs.ToArray(), serializerSettings);
            }
            else
            {
                serializedVp = JsonConvert.SerializeObject(valuePair, serializerSettings);
            }
            // The table holds a single row with only the JSON column set; that column is chosen by
            // the same flag as the branch above.
            ServiceObject.Properties.InitResultTable();
            DataRow results = ResultTable.NewRow();
            results.SetValue(addToArray ? "Serialized_Array" : "Serialized_Item", serializedVp);
            ResultTable.Rows.Add(results);
            ServiceObject.Properties.BindPropertiesToResultTable();
        }

        private void ExecuteMethodDeserialize()
        {
            // Starts as null; on a parse error the failure is handed to ThrowHelper before any row
            // is built.
            VP valuePair = null;
            try
            {
                // JObject.Parse requires a JSON object at the top level, so passing an array
                // string here fails and goes to the catch below.
                valuePair = JObject.Parse(this.Properties.TryGetValue<string>("Serialized_Item")).ToObject<VP>();
            }
            catch (JsonException)
            {
                ThrowHelper.ThrowGenericException(string.Format(Errors.InvalidJsonFormatException, "Serialized_Item", Resources.PlaceholderValuePairObject));
            }
            ServiceObject.Properties.InitResultTable();
            ResultTable.Rows.Add(GetValuePairDataRow(valuePair));
            ServiceObject.Properties.BindPropertiesToResultTable();
        }

        private void ExecuteMethodDeserializeArray()
        {
            // Starts empty, so the loop below adds nothing unless parsing succeeded.
            VP[] valuePairs = new VP[] { };
            try
            {
                valuePairs = JArray.Parse(this.Properties.TryGetValue<string>("Serialized_Array")).ToObject<VP[]>();
            }
            catch (JsonException)
            {
                ThrowHelper.ThrowGenericException(string.Format(Errors.InvalidArrayJsonFormatException, "Serialized_Array", Resources.PlaceholderValuePairObject));
            }
            ServiceObject.Properties.InitResultTable();
            // Adds one row per element in array order; the input "[]" yields a table with no rows.
            foreach (VP valuePair in valuePairs)
            {
                ResultTable.Rows.Add(GetValuePairDataRow(valuePair));
            }
            ServiceObject.Properties.BindPropertiesToResultTable();
        }

        /// <summary>
        /// Reads the input list of the first method in ServiceObject.Methods, not the one being
        /// executed. Given the creation order in AddMethods, that is Serialize, whose inputs are
        /// the six field properties, so Serialized_Array is never read here.
        /// </summary>
        private VP GetValuePairFromExecution()
        {
            VP valuePair = new VP();
            foreach (string input in ServiceObject.Methods[0].InputProperties)
            {
                string inputValue = this.Properties.TryGetValue<string>(input);
                // Empty or missing inputs are skipped, so the model keeps its defaults for them,
                // and serializerSettings then leaves those members out.
                if (!string.IsNullOrEmpty(inputValue))
                {
                    switch (input)
                    {
                        case PropName:
                            valuePair.Name = inputValue;
                            break;

                        case PropValue:
                            valuePair.Value = inputValue;
                            break;

                        case PropValues:
                            try
                            {
                                // The input must be a JSON array of strings; for example ["a","b"]
                                // gives a Values array of length two.
                                valuePair.Values = JArray.Parse(inputValue).ToObject<string[]>();
                            }
                            catch (JsonException)
                            {
                                ThrowHelper.ThrowGenericException(string.Format(Errors.MultipleStringsValueParseException, input));
                            }
                            break;

                        case PropInherited:
                            try
                            {
                                // bool.Parse accepts "true" or "false" in any letter case, with
                                // surrounding whitespace allowed. Input such as "1" or "yes"
                                // throws FormatException.
                                valuePair.Inherited = bool.Parse(inputValue);
                            }
                            catch (FormatException)
                            {
                                ThrowHelper.ThrowGenericException(string.Format(Errors.BooleanValueParseException, inputValue, input));
                            }
                            break;

                        case PropFiles:
                            try
                            {
                                // Each element must convert to the model's ApiFile type; JSON that
                                // does not parse, or does not convert, raises a JsonException.
                                valuePair.Files = JArray.Parse(inputValue).ToObject<Models.ApiFile[]>();
                            }
                            catch (JsonException)
                            {
                                ThrowHelper.ThrowGenericException(string.Format(Errors.MultipleFilesValueParseException, input));
                            }
                            break;
                        case PropOverlayStartPage:
                            try
                            {
                                // int.Parse turns "3" into 3, and text such as "abc" throws
                                // FormatException. Only that exception is handled here; a number
                                // beyond the Int32 range raises OverflowException instead.
                                valuePair.OverlayStartPage = int.Parse(inputValue);
                            }
                            catch (FormatException)
                            {
                                ThrowHelper.ThrowGenericException(string.Format(Errors.PositiveIntegerException, inputValue, input));
                            }
                            break;
                    }
                }
            }
            return valuePair;
        }

        /// <summary>
        /// Builds a row from a parsed pair and is shared by both deserialize paths, so single and
        /// array results have the same columns.
        /// </summary>
        private DataRow GetValuePairDataRow(VP pVp)
        {
            DataRow result = ResultTable.NewRow();
            // Name, Inherited and OverlayStartPage are always written; the other three columns are
            // set only when the model value is non-null.
            result.SetValue(PropName, pVp.Name);
            result.SetValue(PropInherited, pVp.Inherited);
            if (pVp.Value != null)
            {
                result.SetValue(PropValue, pVp.Value);
            }
            if(pVp.Values != null)
            {
                // Values and Files are written back as JSON text with default settings, so
                // ["a","b"] comes back in the same array form that GetValuePairFromExecution
                // parses.
                result.SetValue(PropValues, JsonConvert.SerializeObject(pVp.Values));
            }
            if (pVp.Files != null)
            {
                result.SetValue(PropFiles, JsonConvert.SerializeObject(pVp.Files));
            }
            result.SetValue(PropOverlayStartPage, pVp.OverlayStartPage);
            return result;
        }
    }
}
