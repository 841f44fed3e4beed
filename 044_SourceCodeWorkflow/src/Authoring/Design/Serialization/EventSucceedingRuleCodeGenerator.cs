/*
 * Adds a read/write SucceedingRule bool to the generated succeeding-rule context class, which
 * forwards to the context member. It also adds the base class's EventInstance property. The
 * SucceedingRule property is built once into a static field and the same object is added to each
 * later class.
 */
using System.CodeDom;
using System.Windows.Markup;
using System.Xaml;
namespace SourceCode.Workflow.Authoring.Design.Serialization
{
  /// <summary>
  /// Provides code generator for succeeding rules of event.
  /// </summary>
  internal sealed class EventSucceedingRuleCodeGenerator : ExecutableItemCodeGenerator
  {
    static CodeMemberProperty _sucRuleProperty;

    /// <summary>
    /// Initialize new EventSucceedingRuleCodeGenerator class.
    /// </summary>
    /// <param name="succeedingRule">EventSucceedingRule</param>
    public EventSucceedingRuleCodeGenerator( EventSucceedingRule succeedingRule ) : base( succeedingRule, "SourceCode.KO.EventSucceedingRuleContext" )
    {
      if( _sucRuleProperty == null )
      {
        _sucRuleProperty = CodeGenHelper.CreateProperty( "SucceedingRule", typeof( bool ),
          MemberAttributes.Public | MemberAttributes.Final, true, true );

        CodeFieldReferenceExpression succeedingRuleFieldRefExp = new CodeFieldReferenceExpression(
          this.ContextMemberFieldRefExp, "SucceedingRule" );
        _sucRuleProperty.GetStatements.Add( new CodeMethodReturnStatement( succeedingRuleFieldRefExp ) );
        _sucRuleProperty.SetStatements.Add( new CodeAssignStatement( succeedingRuleFieldRefExp, this.ValueExp ) );
      }
      this.Class.Members.Add( _sucRuleProperty );
      // Provided by the base class, so it needs no cache here.
      this.Class.Members.Add( this.EventInstanceProperty );
    }

  }
}
