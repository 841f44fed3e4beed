/*
 * Holds resolver identifiers as const GUID strings in an internal static class, so only this
 * assembly and any friend assemblies can read them.
 */
namespace SourceCode.Workflow.Data.Resolvers
{
	internal static class ResolverConstants
	{
		/// <summary>
		/// C# inlines const strings at each use, so changing a value only affects code that is
		/// recompiled against it.
		/// </summary>
		public const string ArtifactLibraryPartResolverGUID = "08DF2548-ADC5-4b80-80EF-3C52EE1D520E";
		public const string DecoratorPartResolverGUID = "BC27DFC2-A4ED-4A54-99FE-9A0C69FAE13C";
		public const string ValueTypePartResolverGUID = "103F7A63-4B27-4e64-8283-630D4D352EEE";
		public const string DataFieldPartResolverGUID = "A6A4C4F4-180F-4c11-8D9E-D9CE81EFEFC2";
		public const string XmlFieldPartResolverGUID = "39F80EC4-3609-4a43-A995-41F3EC4D042D";
		public const string WorkflowContextFieldPartResolverGUID = "2EF2EECE-C347-480a-BAC4-81ADF8872B26";
		public const string SmartObjectPartResolverGUID = "59F5D9BC-3B14-45ca-9C94-6FCB3C4D862F";
		public const string SmartObjectItemReferenceFieldPartResolverGUID = "DCAB9253-08BC-4B14-A7B8-AD1D972642D9";
		public const string SmartFunctionPartResolverGUID = "14AC1EBF-C342-41f1-A6A4-3D27BFF56429";
		public const string K2FieldResolverGUID = "106C5886-18B1-4c09-BEB3-6F7342669D18";
		public const string SimpleRuleFieldPartResolverGUID = "1213E0EE-6A9B-492e-944B-4DC0E7EC59EE";
		/// <summary>
		/// This value and the last two are all lowercase while the rest are uppercase or mixed, so
		/// an ordinal string comparison would see case differences; parsing to Guid or comparing
		/// case-insensitively treats them alike.
		/// </summary>
		public const string FunctionFieldPartResolverGUID = "22d1b47c-1d4a-4a8f-9f7e-3cb991e144c6";
		public const string SmartObjectPropertyFieldPartResolverGUID = "2783E911-E733-4c4b-BEC4-FBFCB1DA5E6D";
		public const string SmartWizardFieldPartResolverGUID = "D9A575D9-3296-4209-B238-C79A8429A02E";
		public const string SecurityManagementDataResolverGUID = "3962580F-A473-4AE9-A407-7376892B7BFD";
		public const string ConditionalPartResolverGUID = "a76b5b59-b804-4ad3-a6fa-f1bf476b21bf";
		public const string ActivityOutcomesPartResolverGUID = "6a69c019-d4b0-4b97-aa1d-307c91700728";
	}
}
