namespace SourceCode.Runtime.Services.Forms.Factories
{
	using System;
	using System.ComponentModel.Composition;
	using SourceCode.ComponentModel;
	using Constants = SourceCode.Runtime.Services.Forms.Constants;
	using SourceCode.Forms.Authoring;
	using SourceCode.Runtime.Services.Forms.Properties;

	/// <summary>
	/// Factory generates style profile.
	/// </summary>
	[Export(typeof(IStyleProfileFactory))]
	public class StyleProfileFactory : BaseFactory<StyleProfile>, IStyleProfileFactory
	{
		/// <summary>
		/// Applies changes from initial type to the StyleProfile instance.
		/// </summary>
		/// <param name="rootComplexType">The initially generated type.</param>
		/// <param name="instance">The StyleProfile instance to apply changes to.</param>
		public override void ApplyChanges(ComplexType rootComplexType, StyleProfile instance)
		{
			if (rootComplexType == null) throw new ArgumentNullException("rootComplexType");
			if (instance != null)
			{
				// Update display name AND make it consistent with the plumbing
				instance.DisplayName = rootComplexType.DisplayName;
			}
		}

		/// <summary>
		/// Generates a style profile instance into a generation object.
		/// </summary>
		/// <param name="instance">The StyleProfile instance to extract generation information from.</param>
		/// <param name="options">Generation options to follow.</param>
		/// <param name="itemResult">Generation object to fill.</param>
		public override void Generate(StyleProfile instance, GetItemOptions options, ref GetItemResult itemResult)
		{
			// A null itemResult gets a fresh result, but one that already holds a result is
			// rejected, so a profile is always the root type.
			if (options == null) throw new ArgumentNullException("options");
			if (itemResult == null) itemResult = new GetItemResult();
			// Throws the generic Exception type, so callers cannot catch it by a narrower
			// exception type.
			if (itemResult.Result != null) throw new Exception(Resources.GetItemResultAlreadySetException);

			if (instance != null)
			{
				// Type is styleprofiletype
				itemResult.Result = new ComplexType(instance.Name, "urn:SourceCode/SmartForms/StyleProfile", Constants.BaseTypes.StyleProfileBaseType) { DisplayName = instance.DisplayName };

				// Include Guid
				if (options.Contains(GetOptionFlags.IncludeGuids)) itemResult.AddMember(new SourceCode.ComponentModel.Property("Guid", itemResult.Result<ComplexType>().CreateChildNamespace(), new TypeRef(SourceCode.ComponentModel.DataType.Guid), AssignableModifiers.Constant | AssignableModifiers.ReadOnly, new ValueRef(instance.Guid), true));

				// Include InjectedTarget child
				itemResult.Result<ComplexType>().Flags |= ComplexTypeFlags.IncludeInjectedTarget;
			}
		}
	}
}
