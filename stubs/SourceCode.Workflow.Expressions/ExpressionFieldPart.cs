// Stand-in for the expression field part of SourceCode.Workflow.Expressions.Design, which no part holds:
// a field part whose value is an expression, held as a field of operand and operator parts. No expression
// compiler is here, so its run-time data carries the operands' data without compiled code.
using System.Text;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Expressions.Design
{
	public class ExpressionFieldPart : K2FieldPart
	{
		private K2Field _expression;

		/// <summary>
		/// The expression: operands (fields) and operators (value parts), in order.
		/// </summary>
		public K2Field Expression
		{
			get
			{
				if (_expression == null)
					_expression = new K2Field(this);
				return _expression;
			}
			set { OnNotifyPropertyChanged("Expression", ref _expression, value); }
		}

		/// <summary>
		/// The name the designer gave the expression.
		/// </summary>
		public string CustomName { get; set; }

		/// <summary>
		/// The wizard that configured the expression.
		/// </summary>
		public WizardDefinition WizardDefinition { get; set; }

		/// <summary>
		/// Compiles the expression once its parts are in place. No expression compiler is here: the operands
		/// go to run time as they are (OnGetGetRuntimeData).
		/// </summary>
		public void Compile()
		{
		}

		public override string Description
		{
			get { return _expression == null ? string.Empty : _expression.Description; }
		}

		protected override string ResolverId
		{
			// The expression resolver's id (ExpressionFieldPartResolver).
			get { return "71a54e2e-9109-41da-851d-ea8b86404e0c"; }
		}

		/// <summary>
		/// The operands as the expression resolver reads them; without compiled code it gives no value.
		/// </summary>
		public override string OnGetGetRuntimeData()
		{
			StringBuilder data = new StringBuilder("<Value><Fields>");
			if (_expression != null)
				foreach (K2FieldPart part in _expression.Parts)
					data.Append("<Field>").Append(System.Security.SecurityElement.Escape(part.GetGetRuntimeData())).Append("</Field>");
			return data.Append("</Fields></Value>").ToString();
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
			if (_expression != null)
				content.SetProperty("Expression", _expression);
			if (CustomName != null)
				content.SetProperty("CustomName", CustomName);
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			if (content.HasProperty("Expression"))
				Expression = (K2Field)content.GetPropertyAsPersistableObject("Expression");
			if (content.HasProperty("CustomName"))
				CustomName = content.GetPropertyAsString("CustomName");
		}
	}
}
