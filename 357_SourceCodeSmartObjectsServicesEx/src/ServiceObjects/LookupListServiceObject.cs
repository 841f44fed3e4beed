/*
 * Builds and serves a "lookup list" service object that exposes each enum type used in the
 * description mappings as a List method returning its values. DescribeSchema picks the Graph or
 * EWS mapping table, reduces it to one entry per enum type, and creates one List method per type.
 * It stores that type's assembly-qualified name in the method's metadata under
 * DynamicEnumMethodMetadataKey. Execute reads that metadata back from the invoked method and
 * passes it to List, which loads the type by reflection and writes one row per enum value.
 */
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Common.Extensions;
using SourceCode.SmartObjects.Services.Exchange.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Res = SourceCode.SmartObjects.Services.Exchange.Resources;

namespace SourceCode.SmartObjects.Services.Exchange.ServiceObjects
{
    internal class LookupListServiceObject : BaseServiceObject
    {
        /// <summary>
        /// Metadata key that links DescribeSchema and Execute: the schema writes the enum's
        /// assembly-qualified name under it, and execution reads it back to know which enum to
        /// list.
        /// </summary>
        private const string DynamicEnumMethodMetadataKey = "EnumFullName";

        public LookupListServiceObject(ExchangeServiceSettings serviceSettings)
            : base(serviceSettings)
        {
        }

        public override void DescribeSchema(ServiceInstance serviceInstance)
        {
            Requires.NotNull(serviceInstance, nameof(serviceInstance));

            ServiceObject lookupListServiceObject = SoFactory.CreateServiceObject(Constants.ServiceProps.ServiceObjectLookupList, Res.CommonNameOf.ServiceObjectLookupList, true)
                .AddProperty(Constants.ServiceProps.PropId, Res.CommonNameOf.PropId, SoType.Number, string.Empty)
                .AddProperty(Constants.ServiceProps.PropName, Res.CommonNameOf.PropName, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropDisplayName, Res.CommonNameOf.PropDisplayName, SoType.Text, string.Empty);

            lookupListServiceObject.MetaData.SetValue(Constants.Attributes.ExecutionType, typeof(LookupListServiceObject).FullName);

            // Each key in the mapping is an individual enum value, not a type, so the types have
            // to be derived from the keys below.
            IReadOnlyDictionary<Enum, string> nameMappings = ServiceSettings.IsMSGraph ? Constants.MSG_EnumDescriptionMappings : Constants.EnumDescriptionMappings;
            // Anonymous types compare by value, so Distinct collapses every value of the same enum
            // to one entry. For example, three values of one enum and two of another yield two
            // methods.
            var enumTypeList = nameMappings?.Select(a =>
            {
                Type t = a.Key.GetType();
                return new { t.Name, t.AssemblyQualifiedName };
            }).Distinct();

            foreach (var enumPair in enumTypeList)
            {
                string enumName = enumPair.Name;

                if (ServiceSettings.IsMSGraph)
                {
                    // Under Graph the method is named after the matching EWS enum name when one
                    // exists, so Graph and EWS services expose the same method names.
                    GetOldEwsName(enumPair.Name, out enumName);
                }

                string methodName = Res.CommonNameOf.MethodList + enumName;
                // The system name joins the list prefix and the enum name directly, while the
                // display name inserts a space between them.
                string methodDisplayName = Res.CommonNameOf.MethodList + " " + enumName;

                Method listMethod = SoFactory.CreateMethod(methodName, methodDisplayName, MethodType.List, string.Empty);
                listMethod.MetaData.SetValue(DynamicEnumMethodMetadataKey, enumPair.AssemblyQualifiedName);
                lookupListServiceObject.Methods.Create(listMethod);

                listMethod
                    .AddReturn(Constants.ServiceProps.PropId)
                    .AddReturn(Constants.ServiceProps.PropName)
                    .AddReturn(Constants.ServiceProps.PropDisplayName);
            }

            serviceInstance.ServiceObjects.Create(lookupListServiceObject);
        }

        /// <summary>
        /// Looks the Graph enum name up in MsgToEws and falls back to the unchanged name when there
        /// is no entry.
        /// </summary>
        private void GetOldEwsName(string enumName, out string newenumName)
        {
            if (!Constants.MsgToEws.TryGetValue(enumName, out newenumName))
            {
                newenumName = enumName;
            }
        }

        public override DataTable Execute(ServiceObject serviceObject)
        {
            DataTable dataTable = base.Execute(serviceObject);

            // Only the first method's metadata is consulted, which is where DescribeSchema stored
            // the enum name for each List method.
            string enumFullName = serviceObject.Methods?[0]?.MetaData?.GetValue<string>(DynamicEnumMethodMetadataKey);

            if (string.IsNullOrWhiteSpace(enumFullName))
            {
                throw new InvalidOperationException(Res.ExceptionMessage.FQNOfEnumMustBeSpecified);
            }

            List(dataTable, enumFullName);

            return dataTable;
        }

        private void List(DataTable resultTable, string assemblyQualifiedName)
        {
            Requires.NotNull(resultTable, nameof(resultTable));
            Requires.NotNullOrWhiteSpace(assemblyQualifiedName, nameof(assemblyQualifiedName));

            Type enumType = null;
            Array enumTypeValues = null;
            MethodInfo enumToString = null;
            try
            {
                // The second and third arguments make the load throw instead of returning null,
                // and ignore case in the type name.
                enumType = Type.GetType(assemblyQualifiedName, true, true);

                // Closes EnumHelper<> over the loaded enum so its static members can be called
                // without knowing the type at compile time.
                Type enumHelperOfEnumTypeType = typeof(EnumHelper<>).MakeGenericType(enumType);
                enumToString = enumHelperOfEnumTypeType.GetMethod("ToString", BindingFlags.Public | BindingFlags.Static);
                // GetValues is non-public, so it is located with NonPublic binding flags and
                // invoked statically with no arguments.
                enumTypeValues = (Array)enumHelperOfEnumTypeType.GetMethod("GetValues", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
            catch (Exception exc)
            {
                // Any failure in loading the type, closing the generic, or invoking GetValues is
                // reported as the same broker error, with the cause kept as the inner exception.
                throw new BrokerException(Res.ExceptionMessage.CouldNotDetermineEnumType, exc);
            }

            if (enumType == null || enumTypeValues == null)
            {
                throw new BrokerException(Res.ExceptionMessage.CouldNotDetermineEnumType);
            }

            foreach (Enum enumTypeValue in enumTypeValues)
            {
                DataRow row = resultTable.NewRow();
                // The Id column receives the enum value itself, and the Name column receives its
                // EnumHelper string form.
                row.SetValue(Constants.ServiceProps.PropId, enumTypeValue);
                row.SetValue(Constants.ServiceProps.PropName, enumToString.Invoke(null, new object[] { enumTypeValue }));
                string description = _enumDescriptionHelper?.GetDescription(enumTypeValue);
                // The display name is set only for a non-blank description. Otherwise the column
                // keeps the table's default for a new row.
                if (!string.IsNullOrWhiteSpace(description))
                {
                    row.SetValue(Constants.ServiceProps.PropDisplayName, description);
                }
                resultTable.Rows.Add(row);
            }
        }
    }
}
