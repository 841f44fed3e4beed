using System;
using SourceCode.Forms.Management;

namespace SourceCode.Forms.Utilities.Design
{
	/// <summary>
	/// Hands out the analyzer a control type names in its registration (its analyzer's full type
	/// name), as the control packs register theirs; null for a type with none or one that cannot be loaded.
	/// </summary>
	public sealed class ControlTypeAnalyzerProvider : IControlAnalyzerProvider
	{
		private readonly Func<ControlTypeExplorer> _controlTypes;

		public ControlTypeAnalyzerProvider(Func<ControlTypeExplorer> controlTypes)
		{
			_controlTypes = controlTypes ?? throw new ArgumentNullException(nameof(controlTypes));
		}

		public ControlAnalyzer GetControlResolver(string controlTypeName)
		{
			if (string.IsNullOrEmpty(controlTypeName))
				return null;

			string analyzerName = _controlTypes()?.ControlTypes[controlTypeName]?.AnalyzerFullName;
			if (string.IsNullOrEmpty(analyzerName))
				return null;

			Type analyzerType = Type.GetType(analyzerName, false);
			return analyzerType != null && typeof(ControlAnalyzer).IsAssignableFrom(analyzerType)
				? (ControlAnalyzer)Activator.CreateInstance(analyzerType)
				: null;
		}
	}
}
