using SourceCode.Install.Package.Targets;
using SourceCode.Install.Logging;
using static SourceCode.Install.Logging.CommonAttribute;
using System;

namespace SourceCode.Install.Package.Actions
{
	/// <summary>
	/// This is a template for creating an action.
	/// In the <code>Execute</code> section add your implementation.
	/// </summary>
	public class TemplateAction: SimpleAction
	{
		#region Supporting Code - No Need to modify

		/// <summary>
		/// Implement the TargetParameters property to return a list of all the target parameters that can be read using the <see cref="TargetParameterCollection">TargetParameterCollection</see>.
		/// </summary>
		/// <value>
		/// The <see cref="TargetParameterCollection">TargetParameterCollection</see> list of parameters that can be used.
		/// </value>
		public override TargetParameterCollection TargetParameters
		{
			// Parameters come from the attributes on Tokens, so a new input only needs a new
			// annotated property.
			get
			{
				// The Tokens class defines all the required information that should be loaded from the target
				// All the information in that class should marked with parameter attributes for the information to get loaded.
				// This properties should just return the tokens since tokens are self contained.
				return this.InputTokens.TargetParameters;
			}
		}

		/// <summary>
		/// One method should contain the operation you want to execute.
		/// </summary>
		/// <returns><code>true</code> if successful; otherwise <code>false</code>.</returns>
		public override bool Execute()
		{
			// For logging you could use Indent the log this would be useful to see what you are really doing while testing
			// Indent - Any statements will be logged after this log with the given indentation
			Log.WriteIndent("Start TemplateAction");
			// Populate fills these values from the target before Execute runs.
			Log.Write(this.InputTokens.RequiredParameter);
			Log.Write(this.InputTokens.OptionalParameter);

			// Unindent - Close the indent
			Log.WriteUnindent("End TemplateAction");



			// This placeholder makes the template fail until real work replaces it. Without the
			// throw, an empty action would report success.
			throw new NotImplementedException("Add your own implementation!");
		}

		/// <summary>
		/// The populate method is used to set values into your class properties marked with attributes.
		///	including default values and required values. For these values to be loaded the <see cref="TargetParameterCollection">TargetParameterCollection</see> can be used.
		/// This method is called automatically by the console application.
		/// </summary>
		/// <param name="target">This is the target object that can be used to read values from the target.</param>
		/// <returns></returns>
		public override bool Populate(Target target)
		{
			// The Tokens class defines all the required information that should be loaded from the target
			// All the information in that class should marked with parameter attributes for the information to get loaded.
			// This method should just call the Load on the Token and does not require any other code to be inserted into it.
			return this.InputTokens.Load(target);
		}

		#endregion

		#region "Code section you need to modify to pass in your parameters and results
		/// <summary>
		/// All user defined tokens that the operation should read or write should exist in this class 
		///	using appropriate attributes to enable the reading of values from targets.
		/// </summary>
		public Tokens InputTokens = new Tokens();

		/// <summary>
		/// This class defines the state information, or variables that the action uses. 
		/// All the information in this class should be marked with reflection attributes 
		/// to define whether the value is required (see <see cref="SourceCode.Install.Package.Actions.Required"/>).
		/// If a value should be returned back to the tool then it should be marked with an 
		/// output parameter (see <see cref="SourceCode.Install.Package.Actions.OutputParameter"/>).
		/// Values that should be passed into the ExecuteAction method must be marked as input parameters 
		/// (see  <see cref="SourceCode.Install.Package.Actions.InputParameter"/>).
		/// </summary>
		public class Tokens : TokenPayload
		{
			/// <summary>
			/// When the target gives no value, the Default attribute supplies "This is my default".
			/// </summary>
			[InputParameter("OptionalParameter")]
			[Default("This is my default")]
			public string OptionalParameter { get; set; } = null;

			/// <summary>
			/// A Required parameter that the target does not supply is expected to stop loading
			/// before Execute runs.
			/// </summary>
			[InputParameter("RequiredParameter")]
			[Required]
			public string RequiredParameter { get; set; }
		}

		#endregion
	}
}
