namespace SourceCode.Forms.Authoring.Filters
{
	using System;
	using System.Xml;
	using System.Xml.XPath;
	using filters = SourceCode.Forms.Authoring.Filters;

	public class LogicalExpression : OperatorExpression
	{
		#region Member variables
		String _templateName;
		#endregion

		protected LogicalExpression() {}
		/// <summary>
		/// Every logical operator has a Boolean result, whatever its operand types.
		/// </summary>
		protected LogicalExpression(OperatorType logicalOperator, OperatorArity operatorArity, ExpressionTypes operandTypes, params Expression[] operands)
		: base(logicalOperator, operatorArity, filters.ExpressionType.Boolean, operandTypes, operands)
		{ }

		/// <summary>
		/// Gets or sets the name of the template used to catch this LogicalExpression.
		/// </summary>
		public string TemplateName
		{
			get {return _templateName;}
			set { OnNotifyPropertyChanged<string>("TemplateName", ref _templateName, value); }
		}

		internal override void ReadXml(XmlReader reader)
		{
			// Only TemplateName is read here; the base operator reads every attribute itself.
			string templateName = reader.GetAttribute("TemplateName");
			if (templateName != null)
				this.TemplateName = templateName;

			// Called afterwards so the base reads the attributes and the children.
			base.ReadXml(reader);
		}

		internal override void WriteXml(XmlWriter writer)
		{
			// Omitted when empty, so a null name and an empty name both read back as null.
			if (!string.IsNullOrEmpty(_templateName))
			{
				writer.WriteAttributeString("TemplateName", _templateName);
			}

			base.WriteXml(writer);
		}

		protected override void Dispose(bool disposing)
		{
			if (!this.IsDisposed)
			{
				_templateName = null;
			}

			base.Dispose(disposing);
		}
	}
}
