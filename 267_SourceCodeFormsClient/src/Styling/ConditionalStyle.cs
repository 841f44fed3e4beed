#if !(NETFX_30 || NETFX_35)
using System;

namespace SourceCode.Forms.Client.Styling
{
	using Serialization;

	/// <summary>
	/// Represents a set of styles that only apply under certain conditions specified by an <see cref="Filters.Expression"/>.
	/// </summary>
	/// <value>
	/// Style Element
	///   The style element is used to specify a set of styling information for a particular type of control.  The child elements indicate the styling attribute and the value for the attribute.
	///   
	///   XML Schema:  complexType for StyleCollection ( <Style /> elements )
	///   <![CDATA[
	///   xsd:complexType
	///   	name="Style"
	///   	group:Any
	///   	
	///   	Content
	///   		xsd:element "ConditionalStyles" maxOccurs="unbounded" minOccurs="0"
	///   			xsd:element "Condition"
	///   			xsd:element "Styles"
	/// 
	///   XML Sample:
	///   <Style>
	///     <ConditionalStyles>
	///       <ConditionalStyle>
	///         <Condition>
	///           <Field name="Code" Value="hello" Operation="Equal"/>
	///         <Condition>
	///           <Styles>
	///             <Style>
	///               <BackColor>red</BackColor>
	///               <ForeColor>blue</ForeColor>
	///               <Font-Family>arial</Font-Family>
	///               <Font-Size>11pt</nFont-Size>
	///               <Font-Bold>true</Font-Bold>
	///               <Italic>true</Italic>
	///               <UnderLine>true</UnderLine>
	///               <StrikeOut>true</StrikeOut>
	///             </Style>
	///           </Styles>
	///         </ConditionalStyle>
	///       </ConditionalStyles>
	///     </Style>
	///   ]]>
	/// </value> 
	/// <seealso cref="Style"/>
	/// <seealso cref="StyleCollection"/>
	public sealed class ConditionalStyle
		:
		IClientObjectWithName
	{
		#region Member Variables

		internal const string COLLECTION_NODE_NAME = "ConditionalStyles";
		internal const string ITEM_NODE_NAME = "ConditionalStyle";

		private Guid _guid;
		private string _name;
		private Filters.Expression _expression;
		private StyleCollection _styles;
		#endregion

		#region Constructors

		internal ConditionalStyle()
			:
			base()
		{
		}
		#endregion

		#region Properties
		internal Guid Guid
		{
			get { return _guid; }
		}

		/// <summary>
		/// Gets the name of the <see cref="ConditionalStyle"/>.
		/// </summary>
		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Gets the conditional expression that must be true for this style to apply.
		/// </summary>
		[System.Obsolete("Use SourceCode.Forms.Client.Styling.Expression instead")]
		public Filters.LogicalExpression Condition
		{
			get { return _expression as Filters.LogicalExpression; }
		}

		/// <summary>
		/// Gets the conditional expression that must be true for this style to apply.
		/// </summary>
		public Filters.Expression Expression
		{
			get { return _expression; }
		}

		/// <summary>
		/// Gets the <see cref="StyleCollection"/> cotaining the styles applied for this <see cref="ConditionalStyle"/>.
		/// </summary>
		public StyleCollection Styles
		{
			get
			{
				if (_styles == null)
					_styles = new StyleCollection();

				return _styles;
			}
		}

		#endregion

		#region ArchiveX Serialization

		internal void Load(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			_guid = ax.GetGuid();
			_name = ax.GetString();
			
			if (ax.GetBool() == true)
				_expression = Filters.Expression.Create(ax);
			else
				_expression = null;
			
			if (ax.GetBool() == true)
			{
				_styles = new StyleCollection();
				_styles.Load(ax);
			}
			else
				_styles = null;
		}

		internal void Save(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			ax.AddGuid(_guid);
			ax.AddString(_name);
			ax.AddBool(_expression != null);

			if (_expression != null)
				_expression.Save(ax);

			ax.AddBool(_styles != null);

			if (_styles != null)
				_styles.Save(ax);
		}
		#endregion

		internal void MergeStyles(StyleCollection defaultStyleCollection, ConditionalStyle conditionalStyle)
		{
			if (conditionalStyle == null)
				return;

			if (conditionalStyle.Name != null)
				_name = conditionalStyle.Name;

			if (conditionalStyle.Expression != null)
				_expression = conditionalStyle.Expression;

			Styles.MergeStyles(defaultStyleCollection, conditionalStyle.Styles);
		}	
	}
}
#endif
