/*
 * Builds the CodeDOM members of a generated event context class. The event's type picks the base
 * class name and a set of public wrapper methods and properties. Each of their bodies forwards a
 * call, get or set to the member of the same name reached through ContextMemberFieldRefExp. Server
 * events get activity methods, Client events get worklist methods, and IPC events get connection,
 * binding and process members. Shared groups then add Synchronous, SerialNumber,
 * VerifyCredentials, Event and EventInstance. Each member is built once into a static field when
 * first needed, and that same object is added to every later class.
 */
using System.CodeDom;
using System.Windows.Markup;
using System.Xaml;
namespace SourceCode.Workflow.Authoring.Design.Serialization
{
  /// <summary>
  /// Provides code generator for event item.
  /// </summary>
  internal sealed class EventItemCodeGenerator : ExecutableItemCodeGenerator
  {
    /// <summary>
    /// Static caches shared by all instances. Each member is built on the first constructor run
    /// that needs it, then the identical CodeDOM object is added to every later generated class, so
    /// changing one cached member changes it in all of them. Expressions inside a cached member
    /// keep the ContextMemberFieldRefExp and ValueExp of the instance that built it.
    /// </summary>
    static CodeMemberProperty _eventInstanceProperty;
    static CodeMemberProperty _eventProperty;

    static CodeMemberProperty _connStringProperty;
    static CodeMemberProperty _processProperty;
    static CodeMemberProperty _portProperty;
    static CodeMemberProperty _serverProperty;
    static CodeMemberProperty _synchronousProperty;
    static CodeMemberProperty _ipcTerminateOptionProperty;
    /// <summary>
    /// Reference to BindField on the context member, set when the BindField wrapper is first built.
    /// </summary>
    static CodeMethodReferenceExpression _bindFieldMetExpression;
    static CodeMemberMethod _bindFieldMethod1;
    static CodeMemberMethod _bindFolioMethod1;
    static CodeMemberMethod _bindFolioMethod2;
    static CodeMemberMethod _bindValueMethod;
    static CodeMemberProperty _serialNumberProperty;
    static CodeMemberProperty _verifyCredProperty;

    static CodeMemberMethod _gotoActivityMethod;
    static CodeMemberMethod _gotoActivityMethod2;
    static CodeMemberMethod _expireActivityMethod;
    static CodeMemberMethod _addWorklistMethod;
    static CodeMemberMethod _addWorklistMethod2;
    static CodeMemberMethod _getProcessMethod;
    /// <summary>
    /// Shared by both GotoActivity overloads: the parameter declaration and the method reference
    /// set in the first overload's block are reused by the second.
    /// </summary>
    static CodeParameterDeclarationExpression _gotoNameArg;
    static CodeMethodReferenceExpression _gotoActivityMetExpression;

    /// <summary>
    /// Initialize new EventItemCodeGenerator class.
    /// </summary>
    /// <param name="eventItem">EventItem object.</param>
    public EventItemCodeGenerator( EventItem eventItem ) : base( eventItem, "SourceCode.KO.ClientEventContext" )
    {
      // Read once to choose the type-specific branch; event types matching none of the three
      // branches get no type-specific members.
      EventTypes eType = eventItem.Event.Type;

      if( eType == EventTypes.Server )
      {
        // Overrides the client context name passed to the base constructor.
        this.ContextClassType.BaseType = "SourceCode.KO.ServerEventContext";

        // Example: the first Server event builds the one-argument GotoActivity here. A second
        // Server event finds it non-null, skips the block and only adds the cached method below.
        if( _gotoActivityMethod == null )
        {
          _gotoNameArg = new CodeParameterDeclarationExpression( typeof( string ), "name" );
          _gotoActivityMethod = CodeGenHelper.CreateMethod( "GotoActivity", MemberAttributes.Public | MemberAttributes.Final,
             _gotoNameArg );
          _gotoActivityMetExpression = new CodeMethodReferenceExpression( this.ContextMemberFieldRefExp, "GotoActivity" );
          _gotoActivityMethod.Statements.Add(
            new CodeMethodInvokeExpression( _gotoActivityMetExpression, new CodeArgumentReferenceExpression( "name" ) ) );
        }
        // Kept outside the null check so each generated server class gets the method, not only the
        // first.
        this.Class.Members.Add( _gotoActivityMethod );

        // Needs _gotoNameArg and _gotoActivityMetExpression from the block above. Both caches are
        // filled in the same run on the first Server event, so they are set by the time this block
        // runs.
        if( _gotoActivityMethod2 == null )
        {
          CodeParameterDeclarationExpression arg2 = new CodeParameterDeclarationExpression( typeof(bool),
            "expireAll" );
          _gotoActivityMethod2 = CodeGenHelper.CreateMethod( "GotoActivity", MemberAttributes.Public | MemberAttributes.Final,
            _gotoNameArg,
            arg2 );

          // The generated overload passes name and expireAll through to the context's GotoActivity
          // in that order.
          _gotoActivityMethod2.Statements.Add(
            new CodeMethodInvokeExpression( _gotoActivityMetExpression, new CodeArgumentReferenceExpression( "name" ),
              new CodeArgumentReferenceExpression( "expireAll" ) ) );
        }
        this.Class.Members.Add( _gotoActivityMethod2 );

        if( _expireActivityMethod == null )
        {
          // Unlike the second GotoActivity overload, ExpireActivity builds its own parameter and
          // method reference instead of reusing the shared ones.
          CodeParameterDeclarationExpression arg = new CodeParameterDeclarationExpression( typeof( string ), "name" );

          _expireActivityMethod = CodeGenHelper.CreateMethod( "ExpireActivity", MemberAttributes.Public | MemberAttributes.Final, arg );

          CodeMethodReferenceExpression expireActivityMetExpression = new CodeMethodReferenceExpression( this.ContextMemberFieldRefExp,
            "ExpireActivity" );

          CodeArgumentReferenceExpression nameArg = new CodeArgumentReferenceExpression( "name" );

          _expireActivityMethod.Statements.Add(
            new CodeMethodInvokeExpression( expireActivityMetExpression, nameArg ) );
        }
        this.Class.Members.Add( _expireActivityMethod );

      }
      else if( eType == EventTypes.Client )
      {
        // Client events get two AddWorklist overloads, which differ only by the extra
        // instructionField argument.
        this.ContextClassType.BaseType = "SourceCode.KO.ClientEventContext";

        if( _addWorklistMethod == null )
        {
          CodeParameterDeclarationExpression arg = new CodeParameterDeclarationExpression( typeof(string),
            "platform" );

          CodeParameterDeclarationExpression arg2 = new CodeParameterDeclarationExpression( typeof(string),
            "data" );

          _addWorklistMethod = CodeGenHelper.CreateMethod( "AddWorklist", MemberAttributes.Public | MemberAttributes.Final, arg, arg2 );

          CodeMethodReferenceExpression addWorklistMetExpression = new CodeMethodReferenceExpression( this.ContextMemberFieldRefExp,
            "AddWorklist" );

          CodeArgumentReferenceExpression platformArg = new CodeArgumentReferenceExpression( "platform" );

          CodeArgumentReferenceExpression dataArg = new CodeArgumentReferenceExpression( "data" );

          _addWorklistMethod.Statements.Add( new CodeMethodInvokeExpression( addWorklistMetExpression, platformArg,
            dataArg ) );
        }
        this.Class.Members.Add( _addWorklistMethod );

        if( _addWorklistMethod2 == null )
        {
          CodeParameterDeclarationExpression arg
            = new CodeParameterDeclarationExpression( typeof( string ), "platform" );

          CodeParameterDeclarationExpression arg2
            = new CodeParameterDeclarationExpression( typeof( string ), "data" );

          CodeParameterDeclarationExpression arg3
            = new CodeParameterDeclarationExpression( typeof( string ), "instructionField" );

          // Built independently of the two-argument overload, with its own parameters and its own
          // method reference.
          _addWorklistMethod2 = CodeGenHelper.CreateMethod( "AddWorklist", MemberAttributes.Public | MemberAttributes.Final,
            arg, arg2, arg3 );

          CodeMethodReferenceExpression addWorklistMetExpression = new CodeMethodReferenceExpression( this.ContextMemberFieldRefExp,
            "AddWorklist" );

          CodeArgumentReferenceExpression platformArg = new CodeArgumentReferenceExpression( "platform" );

          CodeArgumentReferenceExpression dataArg = new CodeArgumentReferenceExpression( "data" );

          CodeArgumentReferenceExpression instructionFieldArg = new CodeArgumentReferenceExpression( "instructionField" );

          _addWorklistMethod2.Statements.Add( new CodeMethodInvokeExpression( addWorklistMetExpression, platformArg,
            dataArg, instructionFieldArg ) );
        }
        this.Class.Members.Add( _addWorklistMethod2 );

      }
      else if( eType == EventTypes.IPC )
      {
        // IPC events get four read/write forwarding properties, BindField, two BindFolio
        // overloads, BindValue, GetProcess and TerminateOption.
        this.ContextClassType.BaseType = "SourceCode.KO.IPCEventContext";

        if( _connStringProperty == null )
        {
          // Same pattern for every read/write property here: the getter returns the context field,
          // and the setter assigns the incoming value expression to it.
          _connStringProperty = CodeGenHelper.CreateProperty( "ConnectionString", typeof( string ),
            MemberAttributes.Public | MemberAttributes.Final, true, true );
          CodeFieldReferenceExpression connStringFieldRefExp = new CodeFieldReferenceExpression(
            this.ContextMemberFieldRefExp, "ConnectionString" );
          _connStringProperty.GetStatements.Add( new CodeMethodReturnStatement( connStringFieldRefExp ) );
          _connStringProperty.SetStatements.Add( new CodeAssignStatement( connStringFieldRefExp, this.ValueExp ) );
        }
        this.Class.Members.Add( _connStringProperty );

        if( _processProperty == null )
        {
          _processProperty = CodeGenHelper.CreateProperty( "Process", typeof( string ), MemberAttributes.Public | MemberAttributes.Final,
            true, true );

          CodeFieldReferenceExpression processFieldRefExp = new CodeFieldReferenceExpression(
            this.ContextMemberFieldRefExp, "Process" );

          _processProperty.GetStatements.Add( new CodeMethodReturnStatement( processFieldRefExp ) );
          _processProperty.SetStatements.Add( new CodeAssignStatement( processFieldRefExp, this.ValueExp ) );
        }
        this.Class.Members.Add( _processProperty );

        if( _portProperty == null )
        {
          // Port is typed int, unlike the other IPC connection properties, which are strings.
          _portProperty = CodeGenHelper.CreateProperty( "Port", typeof( int ), MemberAttributes.Public | MemberAttributes.Final,
            true, true );

          CodeFieldReferenceExpression portFieldRefExp = new CodeFieldReferenceExpression(
            this.ContextMemberFieldRefExp, "Port" );

          _portProperty.GetStatements.Add( new CodeMethodReturnStatement( portFieldRefExp ) );
          _portProperty.SetStatements.Add( new CodeAssignStatement( portFieldRefExp,
            this.ValueExp ) );
        }
        this.Class.Members.Add( _portProperty );

        if( _serverProperty == null )
        {
          _serverProperty = CodeGenHelper.CreateProperty( "Server", typeof( string ),
            MemberAttributes.Public | MemberAttributes.Final, true, true );

          CodeFieldReferenceExpression serverFieldRefExp = new CodeFieldReferenceExpression(
            this.ContextMemberFieldRefExp, "Server" );

          _serverProperty.GetStatements.Add( new CodeMethodReturnStatement( serverFieldRefExp ) );
          _serverProperty.SetStatements.Add( new CodeAssignStatement( serverFieldRefExp,
            this.ValueExp ) );
        }
        this.Class.Members.Add( _serverProperty );

        // Declared outside the BindField block because the BindValue block below reuses arg, arg3,
        // bindType_ArgRef and destination_ArgRef. These locals are filled only in a run that also
        // builds BindField, which on the first IPC event is the same run that builds BindValue.
        CodeParameterDeclarationExpression arg = null;
        CodeParameterDeclarationExpression arg2 = null;
        CodeParameterDeclarationExpression arg3 = null;
        CodeParameterDeclarationExpression arg4 = null;
        CodeArgumentReferenceExpression bindType_ArgRef = null;
        CodeArgumentReferenceExpression source_ArgRef = null;
        CodeArgumentReferenceExpression destination_ArgRef = null;
        CodeArgumentReferenceExpression direction_ArgRef = null;
        CodeMethodReferenceExpression bindFolioMetExpression = null;
        if( _bindFieldMethod1 == null )
        {
          // The context's enum types are named by string rather than typeof, so the generated code
          // refers to them by full name.
          arg = new CodeParameterDeclarationExpression( "SourceCode.KO.IPCBindType",
            "bindType" );
          arg2 = new CodeParameterDeclarationExpression( typeof( string ), "source" );
          arg3 = new CodeParameterDeclarationExpression( typeof( string ), "destination" );
          arg4 = new CodeParameterDeclarationExpression( "SourceCode.KO.IPCBindDirection",
           "direction" );

          bindType_ArgRef = new CodeArgumentReferenceExpression( "bindType" );
          source_ArgRef = new CodeArgumentReferenceExpression( "source" );
          destination_ArgRef = new CodeArgumentReferenceExpression( "destination" );
          direction_ArgRef = new CodeArgumentReferenceExpression( "direction" );

          _bindFieldMetExpression = new CodeMethodReferenceExpression( this.ContextMemberFieldRefExp,
            "BindField" );

          // The generated BindField(bindType, source, destination, direction) forwards all four
          // arguments in the same order.
          _bindFieldMethod1 = CodeGenHelper.CreateMethod( "BindField", MemberAttributes.Public | MemberAttributes.Final,
            arg, arg2, arg3, arg4 );
          _bindFieldMethod1.Statements.Add( new CodeMethodInvokeExpression( _bindFieldMetExpression,
            bindType_ArgRef, source_ArgRef, destination_ArgRef, direction_ArgRef ) );
        }
        this.Class.Members.Add( _bindFieldMethod1 );

        if( _bindFolioMethod1 == null )
        {
          CodeParameterDeclarationExpression arg5 = new CodeParameterDeclarationExpression( "SourceCode.KO.IPCBindType",
                  "bindType" );
          CodeParameterDeclarationExpression arg6 = new CodeParameterDeclarationExpression( typeof( string ), "source" );

          _bindFolioMethod1 = CodeGenHelper.CreateMethod( "BindFolio", MemberAttributes.Public | MemberAttributes.Final,
               arg5, arg6 );

          // The BindFolio target is built from a field named _context on the generated instance,
          // not from ContextMemberFieldRefExp. The second BindFolio overload reuses this same
          // expression.
          bindFolioMetExpression = new CodeMethodReferenceExpression( new CodeFieldReferenceExpression(
            new CodeThisReferenceExpression(), "_context" ), "BindFolio" );

          CodeArgumentReferenceExpression bindType_ArgRef1 = new CodeArgumentReferenceExpression( "bindType" );
          CodeArgumentReferenceExpression source_ArgRef1 = new CodeArgumentReferenceExpression( "source" );
          CodeMethodInvokeExpression invoke = new CodeMethodInvokeExpression( bindFolioMetExpression, bindType_ArgRef1, source_ArgRef1 );
          _bindFolioMethod1.Statements.Add( invoke );
        }
        this.Class.Members.Add( _bindFolioMethod1 );

        if( _bindFolioMethod2 == null )
        {
          // Needs bindFolioMetExpression from the block above. That local is set only in the run
          // that builds the first overload, which is the same run in which this cache is still
          // null.
          CodeParameterDeclarationExpression arg52 = new CodeParameterDeclarationExpression( typeof( string ),
              "folioValue" );

          _bindFolioMethod2 = CodeGenHelper.CreateMethod( "BindFolio", MemberAttributes.Public | MemberAttributes.Final,
               arg52 );
          CodeArgumentReferenceExpression folioValue_ArgRef = new CodeArgumentReferenceExpression( "folioValue" );
          _bindFolioMethod2.Statements.Add( new CodeMethodInvokeExpression( bindFolioMetExpression, folioValue_ArgRef ) );
        }
        this.Class.Members.Add( _bindFolioMethod2 );

        if( _bindValueMethod == null )
        {
          CodeParameterDeclarationExpression arg5 = new CodeParameterDeclarationExpression( typeof(object),
            "fieldValue" );

          CodeParameterDeclarationExpression arg6 = new CodeParameterDeclarationExpression( "SourceCode.KO.DataType",
           "fieldType" );

          // Generated signature is BindValue(bindType, destination, fieldValue, fieldType). It
          // reuses the same parameter objects as BindField's first and third parameters.
          _bindValueMethod = CodeGenHelper.CreateMethod( "BindValue", MemberAttributes.Public | MemberAttributes.Final,
                arg, arg3, arg5, arg6 );

          CodeMethodReferenceExpression bindValueMetExpression = new CodeMethodReferenceExpression( this.ContextMemberFieldRefExp,
            "BindValue" );

          CodeArgumentReferenceExpression fieldValue_ArgRef = new CodeArgumentReferenceExpression( "fieldValue" );

          CodeArgumentReferenceExpression fieldType_ArgRef = new CodeArgumentReferenceExpression( "fieldType" );

          // Forwards bindType, destination, fieldValue and fieldType in that order, using the
          // argument references made in the BindField block.
          _bindValueMethod.Statements.Add(
            new CodeMethodInvokeExpression( bindValueMetExpression, bindType_ArgRef, destination_ArgRef, fieldValue_ArgRef,
              fieldType_ArgRef ) );
        }
        this.Class.Members.Add( _bindValueMethod );

        if( _getProcessMethod == null )
        {
          CodeParameterDeclarationExpression arg1 = new CodeParameterDeclarationExpression( typeof( string ),
            "processName" );

          CodeParameterDeclarationExpression versionParam = new CodeParameterDeclarationExpression( typeof( int ),
            "version" );

          _getProcessMethod = CodeGenHelper.CreateMethod( "GetProcess", MemberAttributes.Public | MemberAttributes.Final, arg1,
            versionParam );

          // Set after creation so that the body's return statement hands back the context's
          // GetProcess(processName, version) result as a Process.
          _getProcessMethod.ReturnType = new CodeTypeReference( "SourceCode.KO.Process" );

          CodeMethodReferenceExpression getProcessMetExpression = new CodeMethodReferenceExpression( this.ContextMemberFieldRefExp,
            "GetProcess" );

          CodeArgumentReferenceExpression processNameArg = new CodeArgumentReferenceExpression( "processName" );

          CodeArgumentReferenceExpression versionArg = new CodeArgumentReferenceExpression( "version" );

          _getProcessMethod.Statements.Add( new CodeMethodReturnStatement( new CodeMethodInvokeExpression( getProcessMetExpression,
            processNameArg, versionArg ) ) );
        }
        this.Class.Members.Add( _getProcessMethod );

        if( _ipcTerminateOptionProperty == null )
        {
          // The property type is given by name, as with the other context enums.
          _ipcTerminateOptionProperty = CodeGenHelper.CreateProperty( "TerminateOption", "SourceCode.KO.IPCTerminateOption",
            MemberAttributes.Public | MemberAttributes.Final, true, true );

          CodeFieldReferenceExpression ipcTerminateOptionFieldRefExp = new CodeFieldReferenceExpression(
            this.ContextMemberFieldRefExp, "TerminateOption" );

          _ipcTerminateOptionProperty.GetStatements.Add( new CodeMethodReturnStatement( ipcTerminateOptionFieldRefExp ) );
          _ipcTerminateOptionProperty.SetStatements.Add( new CodeAssignStatement( ipcTerminateOptionFieldRefExp,
            this.ValueExp ) );
        }
        this.Class.Members.Add( _ipcTerminateOptionProperty );

      }

      // Synchronous is shared by Server and IPC events, so Client contexts never get it.
      if( eventItem.Event.Type == EventTypes.Server || eventItem.Event.Type == EventTypes.IPC )
      {
        if( _synchronousProperty == null )
        {
          _synchronousProperty = CodeGenHelper.CreateProperty( "Synchronous", typeof( bool ),
            MemberAttributes.Public | MemberAttributes.Final, true, true );

          CodeFieldReferenceExpression synchronousFieldRefExp = new CodeFieldReferenceExpression(
            this.ContextMemberFieldRefExp, "Synchronous" );
          _synchronousProperty.GetStatements.Add( new CodeMethodReturnStatement( synchronousFieldRefExp ) );
          _synchronousProperty.SetStatements.Add( new CodeAssignStatement( synchronousFieldRefExp,
            this.ValueExp ) );
        }
        this.Class.Members.Add( _synchronousProperty );
      }

      // SerialNumber and VerifyCredentials go to Client and Server contexts only, not IPC.
      if( eventItem.Event.Type == EventTypes.Client || eventItem.Event.Type == EventTypes.Server )
      {
        if( _serialNumberProperty == null )
        {
          // Read-only: the last flag is false and only getter statements are added, returning the
          // context's SerialNumber.
          _serialNumberProperty = CodeGenHelper.CreateProperty( "SerialNumber", typeof( string ),
            MemberAttributes.Public | MemberAttributes.Final, true, false );

          _serialNumberProperty.GetStatements.Add( new CodeMethodReturnStatement(
            new CodeFieldReferenceExpression( this.ContextMemberFieldRefExp, "SerialNumber" ) ) );
        }
        this.Class.Members.Add( _serialNumberProperty );

        if( _verifyCredProperty == null )
        {
          _verifyCredProperty = CodeGenHelper.CreateProperty( "VerifyCredentials", typeof( bool ),
            MemberAttributes.Public | MemberAttributes.Final, true, true );

          CodeFieldReferenceExpression verifyCredsFieldRefExp =
            new CodeFieldReferenceExpression( this.ContextMemberFieldRefExp, "VerifyCredentials" );
          _verifyCredProperty.GetStatements.Add( new CodeMethodReturnStatement( verifyCredsFieldRefExp ) );
          _verifyCredProperty.SetStatements.Add( new CodeAssignStatement( verifyCredsFieldRefExp, this.ValueExp ) );
        }
        this.Class.Members.Add( _verifyCredProperty );
      }

      // Comes from the base class and is added for every event type, including those matching none
      // of the branches.
      this.Class.Members.Add( ActivityInstanceDestinationProperty );

      // Event and EventInstance are read-only for every event type, and each getter returns the
      // context member of the same name.
      if( _eventProperty == null )
      {
        _eventProperty = CodeGenHelper.CreateProperty( "Event", "SourceCode.KO.Event", MemberAttributes.Public | MemberAttributes.Final,
          true, false );

        _eventProperty.GetStatements.Add( new CodeMethodReturnStatement(
          new CodeFieldReferenceExpression( this.ContextMemberFieldRefExp, "Event" ) ) );
      }
      this.Class.Members.Add( _eventProperty );

      if( _eventInstanceProperty == null )
      {
        _eventInstanceProperty = CodeGenHelper.CreateProperty( "EventInstance", "SourceCode.KO.EventInstance", MemberAttributes.Public |
          MemberAttributes.Final, true, false );

        _eventInstanceProperty.GetStatements.Add( new CodeMethodReturnStatement( new CodeFieldReferenceExpression(
          this.ContextMemberFieldRefExp, "EventInstance" ) ) );
      }
      this.Class.Members.Add( _eventInstanceProperty );

    }

  }
}
