/*
 * Builds one ComplexType for a view parameter and attaches it under a nested "Parameters" type of
 * the generation result. When correlation GUIDs are requested, private constant Guid and Name
 * members are added. ApplyChanges only enforces disposal.
 */
namespace SourceCode.Runtime.Services.Forms.Factories
{
	using System;
	using System.ComponentModel.Composition;
	using SourceCode.ComponentModel;
	using Constants = SourceCode.Runtime.Services.Forms.Constants;
	using SourceCode.Forms.Authoring;

	///<summary>
	/// ViewParameterFactory
	///</summary>
	[Export(typeof(IViewParameterFactory))]
	public class ViewParameterFactory : BaseFactory<ViewParameter>, IViewParameterFactory
	{
		/// <summary>
		/// Set by Dispose and checked at the start of both public methods.
		/// </summary>
		private bool disposed = false;

		#region Construction

		///<summary>
		///</summary>
		public ViewParameterFactory()
		{
		}

		#endregion Construction

		#region Methods

		/// <summary>
		///
		/// </summary>
		/// <param name="instance"></param>
		/// <param name="options"></param>
		/// <param name="itemResult"></param>
		public override void Generate(ViewParameter instance, GetItemOptions options, ref GetItemResult itemResult)
		{
			if (disposed) throw new ObjectDisposedException(GetType().FullName);
			if (itemResult == null) throw new ArgumentNullException("itemResult");

			// A null parameter, or options without BuildTypes, leaves the result unchanged.
			if (instance != null && options.Contains(GetOptionFlags.BuildTypes))
			{
				// Every parameter asks for the same "Parameters" name, so repeated calls on one
				// result place all parameters under that one nested type.
				var viewParametersType = itemResult.Result<ComplexType>().GetNestedComplexType("Parameters", true);
				var viewParameterType = new ComplexType(instance.Name, viewParametersType.CreateChildNamespace(), Constants.BaseTypes.ParameterBaseType);

				// Guid
				if (options.Contains(GetOptionFlags.IncludeCorrelationGuids)) viewParameterType.AddMember(new SourceCode.ComponentModel.Property("Guid", viewParameterType.CreateChildNamespace(), new TypeRef(SourceCode.ComponentModel.DataType.Guid), AssignableModifiers.Constant, new ValueRef(instance.Guid), true) { Scope = MemberScope.Private });

				// Name
				if (options.Contains(GetOptionFlags.IncludeCorrelationGuids)) viewParameterType.AddMember(new SourceCode.ComponentModel.Property("Name", viewParameterType.CreateChildNamespace(), new TypeRef(SourceCode.ComponentModel.DataType.Text), AssignableModifiers.Constant, new ValueRef(instance.Name), true) { Scope = MemberScope.Private });

				// The parameter type is attached after its optional members are added.
				viewParametersType.AddMember(viewParameterType);
			}
		}

		///<summary>
		///</summary>
		///<param name="rootComplexType"></param>
		///<param name="instance"></param>
		public override void ApplyChanges(ComplexType rootComplexType, ViewParameter instance)
		{
			if (disposed) throw new ObjectDisposedException(GetType().FullName);
		}

		#region IDisposable Members

		///<summary>
		///</summary>
		protected override void Dispose(bool disposing)
		{
			// The flag is set only once, but base.Dispose runs on every call.
			if (!disposed) disposed = true;

			base.Dispose(disposing);
		}

		#endregion

		#endregion Methods
	}
}
