using System;

namespace SourceCode.ServiceObjectModel.Core.Metadata
{
	/// <summary>
	/// Modification Transformation EventHandler
	/// </summary>
	/// <param name="Module">The current compiled module.</param>
	/// <param name="Function">The current compiled function.</param>
	/// <param name="TransformationMappings">Add transformation mappings or do work with ReflectedParameters and Structures.</param>
	public delegate void OnModifyTransformations(ComponentInformation Component, ReflectedModule Module, CustomFunction Function, Mappings TransformationMappings);
}
