/*
 * Shared names for folders, configuration keys, method types and serialization members, plus the
 * table of accepted environment hosts. AssureSignService writes the folder and configuration key
 * strings out literally, so these values must stay identical to those literals.
 */
namespace SourceCode.SmartObjects.Services.AssureSign
{
    public class Constants
    {
        public const string VERSION = "2.0";
        public const string MANAGEMENT_FOLDER = "Management";
        public const string TEMPLATES_FOLDER = "Templates";
        public const string PROP_ASSURESIGN_URL_KEY = "Cytemex AssureSign Environment";
        public const string PROP_API_KEY_KEY = "API Key";
        public const string PROP_API_USERNAME_KEY = "API Username";
        public const string PROP_CONTEXT_USERNAME = "Context Username";
        public const string METHOD_TYPE_SERVICE_KEY = "methodType";
        public const string SERIALIZATION_METHOD_TYPE = "Serialization";
        public const string PROP_SERIALIZED_ITEM = "Serialized_Item";
        public const string PROP_SERIALIZED_ARRAY = "Serialized_Array";

        public const string SERIALIZE_METHOD_NAME = "Serialize";
        public const string SERIALIZE_ADD_ITEM_TO_ARRAY_METHOD_NAME = "SerializeAddItemToArray";
        public const string SERIALIZE_ITEM_TO_ARRAY_METHOD_NAME = "SerializeItemToArray";

        public const string DESERIALIZE_METHOD_NAME = "Deserialize";
        public const string DESERIALIZE_ARRAY_METHOD_NAME = "DeserializeArray";

        /// <summary>
        /// Maps each environment host accepted by DescribeSchema to an account host. Lookups are
        /// case sensitive, which is why the configured value is lowercased before ContainsKey. The
        /// first entry enumerated is the default environment in GetConfigSection, so reordering the
        /// entries changes the default. Several environments share one account host.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<string, string> ENVIRONMENTS = new System.Collections.Generic.Dictionary<string, string> {{"www.assuresign.net", "account.assuresign.net"},
                                                                                                                {"na1.assuresign.net", "account.assuresign.net"},
                                                                                                                {"ca1.assuresign.net", "account.assuresign.net"},
                                                                                                                {"eu1.assuresign.net", "account.assuresign.net"},
                                                                                                                {"au.assuresign.net", "au-account.assuresign.net"},
                                                                                                                {"sb.assuresign.net", "account.assuresign.net"},
                                                                                                                {"au-sandbox.assuresign.net", "au-account.assuresign.net"},
                                                                                                                {"dev.assuresign.net", "qa-account.assuresign.net"},
                                                                                                                {"qa.assuresign.net", "qa-account.assuresign.net"},
                                                                                                                {"qa-test.assuresign.net", "qa-account.assuresign.net"}};
    }
}
