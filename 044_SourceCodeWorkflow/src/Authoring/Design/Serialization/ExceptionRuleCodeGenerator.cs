/*
 * Adds wrapper properties to the generated exception context class, which forward to the context
 * member. AddToServerLog and AddToErrorLog are read/write bools whose setters assign the incoming
 * value to the context field. ContextObject, ContextType and ExceptionObject are read-only and
 * only return the context's values. Each property is built into a static field on the first
 * construction and reused for each later class.
 */
using System.CodeDom;
using System.Windows.Markup;
using System.Xaml;

namespace SourceCode.Workflow.Authoring.Design.Serialization
{
  /// <summary>
  /// Provides code generator for exception item.
  /// </summary>
  internal sealed class ExceptionRuleCodeGenerator : ExecutableItemCodeGenerator
  {
    #region Data Members

    /// <summary>
    /// Shared across all instances. Built expressions keep the ContextMemberFieldRefExp and
    /// ValueExp of the first generator that created them, and the same member object ends up in
    /// each generated class.
    /// </summary>
    static CodeMemberProperty _addToServerProperty;
    static CodeMemberProperty _addToErrorLogProperty;
    static CodeMemberProperty _contextObjProperty;
    static CodeMemberProperty _excObjectProperty;
    static CodeMemberProperty _contextTypeProperty;

    #endregion

    #region Constructors

    /// <summary>
    /// Initialize new ExceptionRuleCodeGenerator class.
    /// </summary>
    /// <param name="exceptionRule">Exception rule.</param>
    public ExceptionRuleCodeGenerator( ExceptionRule exceptionRule ) : base( exceptionRule , "SourceCode.KO.ExceptionContext" )
    {

      // Added outside the null check, so each new exception class gets the cached property, not
      // only the first one.
      if( _addToServerProperty == null )
      {
        _addToServerProperty = CodeGenHelper.CreateProperty( "AddToServerLog", typeof(bool),
          MemberAttributes.Public | MemberAttributes.Final, true, true );
        CodeFieldReferenceExpression addToServerFieldRefExp = new CodeFieldReferenceExpression( this.ContextMemberFieldRefExp,
           "AddToServerLog" );
        _addToServerProperty.GetStatements.Add(
                new CodeMethodReturnStatement( addToServerFieldRefExp ) );
        _addToServerProperty.SetStatements.Add( new CodeAssignStatement( addToServerFieldRefExp,
          this.ValueExp ) );
      }
      this.Class.Members.Add( _addToServerProperty );

      if( _addToErrorLogProperty == null )
      {
        _addToErrorLogProperty = CodeGenHelper.CreateProperty( "AddToErrorLog", typeof(bool),
          MemberAttributes.Public | MemberAttributes.Final, true, true );

        CodeFieldReferenceExpression addToErrorLogFieldRefExp = new CodeFieldReferenceExpression( this.ContextMemberFieldRefExp,
          "AddToErrorLog" );
        _addToErrorLogProperty.GetStatements.Add(
               new CodeMethodReturnStatement( addToErrorLogFieldRefExp ) );
        _addToErrorLogProperty.SetStatements.Add( new CodeAssignStatement( addToErrorLogFieldRefExp,
          this.ValueExp ) );
      }
      this.Class.Members.Add( _addToErrorLogProperty );

      // ContextObject is exposed as object, so generated code must cast it to use anything
      // specific to its type.
      if( _contextObjProperty == null )
      {
        _contextObjProperty = CodeGenHelper.CreateProperty( "ContextObject", typeof(object),
          MemberAttributes.Public | MemberAttributes.Final, true, false );

        _contextObjProperty.GetStatements.Add( new CodeMethodReturnStatement(
          new CodeFieldReferenceExpression( this.ContextMemberFieldRefExp, "ContextObject" ) ) );
      }
      this.Class.Members.Add( _contextObjProperty );

      if( _contextTypeProperty == null )
      {
        _contextTypeProperty = CodeGenHelper.CreateProperty( "ContextType", "SourceCode.KO.ContextType",
          MemberAttributes.Public | MemberAttributes.Final, true, false );

        _contextTypeProperty.GetStatements.Add( new CodeMethodReturnStatement(
          new CodeFieldReferenceExpression( this.ContextMemberFieldRefExp, "ContextType" ) ) );
      }
      this.Class.Members.Add( _contextTypeProperty );

      // ExceptionObject is also typed object and read-only: no set statements are added.
      if( _excObjectProperty == null )
      {
        _excObjectProperty = CodeGenHelper.CreateProperty( "ExceptionObject", typeof(object),
          MemberAttributes.Public | MemberAttributes.Final, true, false );

        _excObjectProperty.GetStatements.Add( new CodeMethodReturnStatement(
          new CodeFieldReferenceExpression( this.ContextMemberFieldRefExp, "ExceptionObject" ) ) );
      }
      this.Class.Members.Add( _excObjectProperty );


    }

    #endregion

  }
}
