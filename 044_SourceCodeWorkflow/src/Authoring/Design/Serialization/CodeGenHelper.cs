/*
 * Builds CodeDom class declarations for generated wrapper classes that forward to a workflow
 * context object. CodeClassGeneratorBase creates the type declaration and a public constructor.
 * ContextCodeGenerator adds a `_context` field of the requested context type, a `_resolverManager`
 * field, a constructor taking both and storing them, and members that read through
 * `this._context`. The escalation generators then add SetEscalationRule overloads or EventInstance
 * and Destinations members on top. Many member, statement and expression objects are cached in
 * static fields on first use and then added to every later declaration, so one CodeDom object can
 * sit in many generated classes.
 */
namespace SourceCode.Workflow.Authoring.Design.Serialization
{
	using System;
	using System.CodeDom;

	/// <summary>
	/// Root of the generator hierarchy; it holds no state and only exposes a protected
	/// parameterless constructor.
	/// </summary>
	internal abstract class CodeGeneratorBase
	{
		protected CodeGeneratorBase()
		{
		}
	}

	/// <summary>
	/// Each instance owns one CodeTypeDeclaration and the public constructor placed in it at
	/// construction. Subclasses fill in members, constructor parameters and statements through
	/// Class and Constructor before Generate hands the declaration to a type collection.
	/// </summary>
	internal abstract class CodeClassGeneratorBase : CodeGeneratorBase
	{
		#region private internal fields
		private CodeTypeDeclaration _class;
		private CodeConstructor _constructor;
		#endregion

		#region private static fields

		/// <summary>
		/// Static, so every generator instance shares one object of each kind. They are created
		/// lazily by ThisExp and ValueExp, and they carry no per-class data, so reusing them across
		/// generated classes emits the same text.
		/// </summary>
		private static CodeThisReferenceExpression		_thisExp;
		private static CodePropertySetValueReferenceExpression	_propertyValueExp;

		#endregion

		#region Ctor
		/// <summary>
		/// The constructor is added to Members first, so it precedes every member a subclass adds
		/// later. ContextCodeGenerator then appends its parameters and assignments to this same
		/// object.
		/// </summary>
		protected CodeClassGeneratorBase(string className)
		{
			// Build the class decl with the given name. The type in the system.codedom depicts this class
			// in the code model engine.
			this._class = new CodeTypeDeclaration(className);

			// Create the default structure for the CodeDom tree. To create code one need to create a class
			// and an initlaize method
			this._constructor = CodeGenHelper.CreateConstructor(MemberAttributes.Public);

			// Now add the constructor to the class type.
			this._class.Members.Add(this._constructor);
		}
		#endregion

		#region Properties

		/// <summary>
		/// This is the same object held in Class.Members, so parameters and statements added
		/// through it appear in the emitted constructor.
		/// </summary>
		protected internal CodeConstructor Constructor
		{
			get
			{
				return this._constructor;
			}
		}
		
		protected CodeThisReferenceExpression ThisExp
		{
			get
			{
				if (_thisExp == null)
					_thisExp = new CodeThisReferenceExpression();

				return _thisExp;
			}
		}

		/// <summary>
		/// Emitted as the setter's implicit value keyword; it is cached statically like ThisExp.
		/// </summary>
		protected CodePropertySetValueReferenceExpression ValueExp
		{
			get
			{
				if (_propertyValueExp == null)
					_propertyValueExp = new CodePropertySetValueReferenceExpression();

				return _propertyValueExp;
			}
		}

		protected internal CodeTypeDeclaration Class
		{
			get
			{
				return _class;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// The Contains check keeps a second Generate call with the same collection from adding the
		/// declaration twice.
		/// </summary>
		protected internal virtual void Generate(CodeTypeDeclarationCollection types, GenerationOptions options)
		{
			if (!types.Contains(Class))
				types.Add(Class);
		}

		/// <summary>
		/// Only the declaration's name changes; a CodeConstructor is emitted under its declaring
		/// type's name, so the constructor follows the rename.
		/// </summary>
		protected virtual void SetClassName(string name)
		{
			this._class.Name = name;
		}
		#endregion

	}

	/// <summary>
	/// Adds the plumbing every context wrapper shares: a per-class `_context` field typed by the
	/// contextType string, a `_resolverManager` field, a (context, resolverManager) constructor
	/// storing both, and members whose bodies read through `this._context`. The field is referenced
	/// only by the string "_context", so that name is a fixed contract between the field and every
	/// cached expression.
	/// </summary>
	internal abstract class ContextCodeGenerator : CodeClassGeneratorBase
	{
		#region Ctor
		protected ContextCodeGenerator(string className, string contextType)
			: base(className)
			{
				// This building constructors and initialize methods.
				this._mContextField = new CodeMemberField(contextType, "_context");

				// The resolver manager field does not depend on contextType, so one static
				// declaration is built on the first construction and added to every later class
				// too.
				if (_mResolverManField == null)
				_mResolverManField = CodeGenHelper.CreateMemberField(typeof(SourceCode.Framework.Data.ResolverManager), "_resolverManager",
						MemberAttributes.Private);
				
				// The order of these Add calls sets the emitted member order: the two fields,
				// ResolverManager, GetServerContext, StringTable, then ProcessInstance.
				Class.Members.Add(ContextMemberField);
				Class.Members.Add(ResolverManagerMemberField);
				Class.Members.Add(ResolverManagerProperty);

				// The method's return type is the context field's type. For a contextType of
				// "SourceCode.KO.EventEscalationRuleContext", the override returns that type and
				// its body is `return this._context;`.
				CodeMemberMethod GetServerContextMethod = CodeGenHelper.CreateMethod("GetServerContext", this._mContextField.Type,
					(MemberAttributes.Public | MemberAttributes.Override));

				GetServerContextMethod.Statements.Add(new CodeMethodReturnStatement(ContextMemberFieldRefExp));

				Class.Members.Add(GetServerContextMethod);
				Class.Members.Add(StringTableProperty);
				Class.Members.Add(ProcessInstanceProperty);

				// Create the constructor method.
				Constructor.Parameters.Add(new CodeParameterDeclarationExpression(this._mContextField.Type,
						"context"));
				// This is added after the context parameter, so the signature is (context,
				// resolverManager). ContextClassType depends on context staying at index 0.
				Constructor.Parameters.Add(ResolverManagerArgDec);

				// These cached statements copy the arguments into `_context` and
				// `_resolverManager`. Their argument names must match the parameter names
				// "context" and "resolverManager" declared just above.
				Constructor.Statements.Add(ContextArgAssignment);
				Constructor.Statements.Add(ResolverManArgAssignment);
			}
		#endregion Ctor

		#region Properties

		#region Public Properties

		/// <summary>
		/// Like the other cached forwarding properties here, it is built once and shared by every
		/// class that adds it, and its getter returns `this._context.ActivityInstance`. The member
		/// access is written as a field reference, which emits the same dotted syntax a property
		/// access would.
		/// </summary>
		protected CodeMemberProperty ActivityInstanceProperty
		{
			get
			{
				if (ContextCodeGenerator._activityInstancePropertyDec == null)
				{
					ContextCodeGenerator._activityInstancePropertyDec =
						CodeGenHelper.CreateProperty("ActivityInstance", "SourceCode.KO.ActivityInstance",
							MemberAttributes.Override|MemberAttributes.Public, true, false);
					CodeFieldReferenceExpression activityInstanceRefExp =
							new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "ActivityInstance");
					ContextCodeGenerator._activityInstancePropertyDec.GetStatements.Add(
						new CodeMethodReturnStatement(activityInstanceRefExp));
				}
				return ContextCodeGenerator._activityInstancePropertyDec;
			}
		}

		protected CodeMemberProperty ActivityInstanceDestinationProperty
		{
			get
			{
				if (ContextCodeGenerator._activityInstanceDestinationPropertyDec == null)
				{
					ContextCodeGenerator._activityInstanceDestinationPropertyDec =
						CodeGenHelper.CreateProperty("ActivityInstanceDestination", "SourceCode.KO.ActivityInstanceDestination",
							MemberAttributes.Override|MemberAttributes.Public, true, false);
					CodeFieldReferenceExpression activityInstanceDestinationRefExp =
							new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "ActivityInstanceDestination");
					ContextCodeGenerator._activityInstanceDestinationPropertyDec.GetStatements.Add(
						new CodeMethodReturnStatement(activityInstanceDestinationRefExp));
				}
				return ContextCodeGenerator._activityInstanceDestinationPropertyDec;
			}
		}

		/// <summary>
		/// This differs from its siblings only in that its type comes from typeof(string) instead
		/// of a type-name string.
		/// </summary>
		protected CodeMemberProperty SerialNumberProperty
		{
			get
			{
				if (ContextCodeGenerator._serialNumberPropertyDec == null)
				{
					ContextCodeGenerator._serialNumberPropertyDec =
						CodeGenHelper.CreateProperty("SerialNumber", typeof(string),
							MemberAttributes.Override | MemberAttributes.Public, true, false);
					CodeFieldReferenceExpression serialNumberRefExp =
							new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "SerialNumber");
					ContextCodeGenerator._serialNumberPropertyDec.GetStatements.Add(
						new CodeMethodReturnStatement(serialNumberRefExp));
				}
				return ContextCodeGenerator._serialNumberPropertyDec;
			}
		}
		protected CodeMemberProperty EventInstanceProperty
		{
			get
			{
				if (ContextCodeGenerator._eventInstancePropertyDec == null)
				{
					ContextCodeGenerator._eventInstancePropertyDec =
						CodeGenHelper.CreateProperty("EventInstance", "SourceCode.KO.EventInstance",
							MemberAttributes.Override|MemberAttributes.Public, true, false);
					CodeFieldReferenceExpression eventInstanceRefExp =
							new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "EventInstance");
					ContextCodeGenerator._eventInstancePropertyDec.GetStatements.Add(
						new CodeMethodReturnStatement(eventInstanceRefExp));
				}
				return ContextCodeGenerator._eventInstancePropertyDec;
			}
		}

		/// <summary>
		/// The ContextCodeGenerator constructor adds this property to every context class, whereas
		/// the escalation generators add EventInstance themselves.
		/// </summary>
		protected CodeMemberProperty ProcessInstanceProperty
			{
				get
				{
					if (ContextCodeGenerator._processInstancePropertyDec == null)
					{
						ContextCodeGenerator._processInstancePropertyDec =
							CodeGenHelper.CreateProperty("ProcessInstance", "SourceCode.KO.ProcessInstance",
							MemberAttributes.Override | MemberAttributes.Public, true, false);
						CodeFieldReferenceExpression procecssInstanceRefExp =
								new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "ProcessInstance");
						ContextCodeGenerator._processInstancePropertyDec.GetStatements.Add(
							new CodeMethodReturnStatement(procecssInstanceRefExp));
					}
					return ContextCodeGenerator._processInstancePropertyDec;
				}
			}
		#endregion Public Properties

		#region Private Properties

		/// <summary>
		/// It forwards to `this._resolverManager` rather than to the context, so its body does not
		/// depend on the context type.
		/// </summary>
		private CodeMemberProperty ResolverManagerProperty
		{
			get
			{
				if (_resolverManagerPropertyDec == null)
				{
					_resolverManagerPropertyDec = 
						CodeGenHelper.CreateProperty("ResolverManager", typeof(SourceCode.Framework.Data.ResolverManager),
						MemberAttributes.Override | MemberAttributes.Public, true, false);

					_resolverManagerPropertyDec.GetStatements.Add(new CodeMethodReturnStatement(ResolverManagerMemberFieldRefExp));
				}
				
				return _resolverManagerPropertyDec;
			}
		}

		/// <summary>
		/// Its getter returns `this._context.StringTable` through the cached
		/// ContextStringTablePropertyRefExp.
		/// </summary>
		private CodeMemberProperty StringTableProperty
		{
			get
			{
				if (ContextCodeGenerator._stringTablePropertyDec == null)
				{
					ContextCodeGenerator._stringTablePropertyDec =
						CodeGenHelper.CreateProperty("StringTable", "SourceCode.KO.StringTable",
							MemberAttributes.Override | MemberAttributes.Public, true, false);
					ContextCodeGenerator._stringTablePropertyDec.GetStatements.Add(new CodeMethodReturnStatement(ContextStringTablePropertyRefExp));
				}
				return ContextCodeGenerator._stringTablePropertyDec;
			}
		}
		#endregion Private Properties

		protected CodeMemberField ContextMemberField
		{
			get
			{
				return this._mContextField;
			}
		}

		private CodeMemberField ResolverManagerMemberField
		{
			get
			{
				return ContextCodeGenerator._mResolverManField;
			}
		}

		/// <summary>
		/// This single static `this._context` expression is the target of every forwarding member
		/// in every generated class. It names the field only by string, so it stays valid whatever
		/// contextType a generator was given.
		/// </summary>
		protected CodeFieldReferenceExpression ContextMemberFieldRefExp
		{
			get
			{
				if (ContextCodeGenerator._mContextFieldReferenceExp == null)
				{
					ContextCodeGenerator._mContextFieldReferenceExp =
						new CodeFieldReferenceExpression(ThisExp, "_context");
				}

				return ContextCodeGenerator._mContextFieldReferenceExp;
			}
		}

		/// <summary>
		/// The cached statement `this._context = context;` depends on neither the class name nor
		/// the context type, so every generated constructor can share it.
		/// </summary>
		private CodeAssignStatement ContextArgAssignment
		{
			get
			{
				if (ContextCodeGenerator._mContextArgAssignment == null)
				{
					ContextCodeGenerator._mContextArgAssignment = CodeGenHelper.CreateAssignmentStatement(
						ContextMemberFieldRefExp, new CodeArgumentReferenceExpression("context"));
				}

				return ContextCodeGenerator._mContextArgAssignment;
			}
		}

		/// <summary>
		/// Builds `this._resolverManager = resolverManager;` once, from the cached field reference
		/// and the parameter name used by ResolverManagerArgDec.
		/// </summary>
		private CodeAssignStatement ResolverManArgAssignment
		{
			get
			{
				if (ContextCodeGenerator._mResolverManArgAssignment == null)
				{
					ContextCodeGenerator._mResolverManArgAssignment = CodeGenHelper.CreateAssignmentStatement(
						ResolverManagerMemberFieldRefExp, new CodeArgumentReferenceExpression("resolverManager"));
				}

				return ContextCodeGenerator._mResolverManArgAssignment;
			}
		}

		private CodeFieldReferenceExpression ResolverManagerMemberFieldRefExp
		{
			get
			{
				if (ContextCodeGenerator._mResolverManFieldReferenceExp == null)
				{
					ContextCodeGenerator._mResolverManFieldReferenceExp = new CodeFieldReferenceExpression(ThisExp, "_resolverManager");
				}

				return ContextCodeGenerator._mResolverManFieldReferenceExp;
			}
		}

		/// <summary>
		/// Its type is the ResolverManager type itself. The context parameter, by contrast, is
		/// built per class from the context type string.
		/// </summary>
		private CodeParameterDeclarationExpression ResolverManagerArgDec
		{
			get
			{
				if (_resolverManArgDec == null)
				{
					_resolverManArgDec = new CodeParameterDeclarationExpression(typeof(SourceCode.Framework.Data.ResolverManager),
						"resolverManager");
				}

				return ContextCodeGenerator._resolverManArgDec;
			}

		}

		

		/// <summary>
		/// Builds `this._context.StringTable` on top of the shared context reference; only
		/// StringTableProperty uses it.
		/// </summary>
		private CodeFieldReferenceExpression ContextStringTablePropertyRefExp
		{
			get
			{
				if (ContextCodeGenerator._mContextStringTablePropertyRefExp == null)
					ContextCodeGenerator._mContextStringTablePropertyRefExp =
						new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "StringTable");

				return ContextCodeGenerator._mContextStringTablePropertyRefExp;
			}
		}

		/// <summary>
		/// Builds the expression `this._context.ProcessInstance` for subclasses that need the
		/// process instance inside generated bodies.
		/// </summary>
		protected CodeFieldReferenceExpression ContextProcInstPropertyRefExp
		{
			get
			{
				if (ContextCodeGenerator._mContextProcInstPropertyRefExp == null)
				{
					ContextCodeGenerator._mContextProcInstPropertyRefExp = 
						new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "ProcessInstance");
				}

				return ContextCodeGenerator._mContextProcInstPropertyRefExp;
			}
		}

		/// <summary>
		/// The context type is recovered from the constructor signature rather than from a stored
		/// value. It returns whatever parameter is first, so inserting a parameter ahead of context
		/// would change the result.
		/// </summary>
		protected CodeTypeReference ContextClassType
		{
			get
			{
				// The context class type could be taken from (The only) constructor.
				return this.Constructor.Parameters[0].Type;
			}
		}
		#endregion

		#region Private Fields
		/// <summary>
		/// This field is per instance because its type comes from the contextType string passed to
		/// the constructor; every other field in this region is a static cache shared by all
		/// instances.
		/// </summary>
		private CodeMemberField	_mContextField;
		private static CodeMemberField _mResolverManField;

		private static CodeFieldReferenceExpression _mContextFieldReferenceExp;
		private static CodeFieldReferenceExpression	_mContextStringTablePropertyRefExp;
		private static CodeFieldReferenceExpression _mResolverManFieldReferenceExp;

		private static CodeFieldReferenceExpression _mContextProcInstPropertyRefExp;

		private static CodeMemberProperty _activityInstancePropertyDec;
		private static CodeMemberProperty _processInstancePropertyDec;
		private static CodeMemberProperty _stringTablePropertyDec;
		private static CodeMemberProperty _resolverManagerPropertyDec;

		private static CodeMemberProperty _serialNumberPropertyDec;
		private static CodeMemberProperty _activityInstanceDestinationPropertyDec;
		private static CodeMemberProperty _eventInstancePropertyDec;

		static CodeAssignStatement _mResolverManArgAssignment;
		static CodeAssignStatement _mContextArgAssignment;
		static CodeParameterDeclarationExpression _resolverManArgDec;
		#endregion Private Fields



	}

	/// <summary>
	/// Adds seven SetEscalationRule overrides to the class. Each passes its arguments unchanged, in
	/// the same order, to SetEscalationRule on ContextMemberFieldRefExp.
	/// </summary>
	internal abstract class EscalationRuleCodeGenerator : ExecutableItemCodeGenerator
	{
		#region Static Fields
		private static CodeMemberMethod _setEscalationMethod1;
		private static CodeMemberMethod _setEscalationMethod2;
		private static CodeMemberMethod _setEscalationMethod3;
		private static CodeMemberMethod _setEscalationMethod4;
		private static CodeMemberMethod _setEscalationMethod5;
		private static CodeMemberMethod _setEscalationMethod6;
		private static CodeMemberMethod _setEscalationMethod7;
		#endregion Static Fields

		#region Ctor
		public EscalationRuleCodeGenerator(EscalationRule escalationRule, string contextType) : base(escalationRule, contextType)
		{
			#region SetEscalationRule parameters

			// SetEscalationRule(DateTime date);
			CodeParameterDeclarationExpression paramDateTime = null;

			// SetEscalationRule(int days, int hours, int minutes, int seconds, int repeat);
			CodeParameterDeclarationExpression paramDays = null;
			CodeParameterDeclarationExpression paramHours = null;
			CodeParameterDeclarationExpression paramMinutes = null;
			CodeParameterDeclarationExpression paramSeconds = null;
			CodeParameterDeclarationExpression paramRepeat = null;

			// SetEscalationRule(..., string availabilityZone);
			CodeParameterDeclarationExpression paramAvailabilityZone = null;

			// SetEscalationRule(..., bool useDefaultZone);
			CodeParameterDeclarationExpression paramUseDefaultZone = null;
			
			// Methods arguments
			CodeArgumentReferenceExpression argDays = null;
			CodeArgumentReferenceExpression argHours = null;
			CodeArgumentReferenceExpression argMinutes = null;
			CodeArgumentReferenceExpression argSeconds = null;
			CodeArgumentReferenceExpression argRepeat = null;
			CodeArgumentReferenceExpression argAvailabilityZone = null;
			CodeArgumentReferenceExpression argDateTime = null;
			CodeArgumentReferenceExpression argUseDefaultZone = null;

			CodeMethodReferenceExpression setEscalationMethodReferenceExpression = null;

			#endregion

			#region Create Methods

			// The EscalationRule context reference is defined in base class 

			if (_setEscalationMethod1 == null)
			{
				// Parameters, arguments and the method reference are built only while
				// `_setEscalationMethod1` is still null, that is, on the first construction. All
				// seven methods are created in that same pass, so later blocks never run with
				// these locals unset.
				paramDateTime = new CodeParameterDeclarationExpression(typeof(DateTime), "date");
				// Each parameter object is reused by every overload that takes it, rather than
				// cloned per method.
				paramDays = new CodeParameterDeclarationExpression(typeof(int), "days");
				paramHours = new CodeParameterDeclarationExpression(typeof(int), "hours");
				paramMinutes = new CodeParameterDeclarationExpression(typeof(int), "minutes");
				paramSeconds = new CodeParameterDeclarationExpression(typeof(int), "seconds");
				paramRepeat = new CodeParameterDeclarationExpression(typeof(int), "repeat");
				paramAvailabilityZone = new CodeParameterDeclarationExpression(typeof(string), "availabilityZone");
				paramUseDefaultZone = new CodeParameterDeclarationExpression(typeof(bool), "useDefaultZone");

				// Argument names must equal the parameter names above, because an argument
				// reference is emitted as the bare name.
				argDays = new CodeArgumentReferenceExpression("days");
				argHours = new CodeArgumentReferenceExpression("hours");
				argMinutes = new CodeArgumentReferenceExpression("minutes");
				argSeconds = new CodeArgumentReferenceExpression("seconds");
				argRepeat = new CodeArgumentReferenceExpression("repeat");
				argAvailabilityZone = new CodeArgumentReferenceExpression("availabilityZone");
				argDateTime = new CodeArgumentReferenceExpression("date");
				argUseDefaultZone = new CodeArgumentReferenceExpression("useDefaultZone");

				// The target is `this._context.SetEscalationRule`, and every overload calls it.
				setEscalationMethodReferenceExpression = new CodeMethodReferenceExpression(this.ContextMemberFieldRefExp, "SetEscalationRule");
				
				_setEscalationMethod1 = CodeGenHelper.CreateMethod("SetEscalationRule", MemberAttributes.Override | MemberAttributes.Public, new CodeParameterDeclarationExpression[] { paramDateTime });
				// Adding an expression to Statements wraps it in an expression statement, so the
				// body is one call; for this overload it is
				// `this._context.SetEscalationRule(date);`.
				_setEscalationMethod1.Statements.Add(new CodeMethodInvokeExpression(setEscalationMethodReferenceExpression, new CodeExpression[] { argDateTime }));
			}
			// Every class gets the same method objects, so editing one overload's body changes it
			// in all escalation rule classes.
			Class.Members.Add(_setEscalationMethod1);

			if (_setEscalationMethod2 == null)
			{
				// This overload takes (date, days, hours, minutes, seconds, repeat). The third
				// drops date; the fourth and fifth append availabilityZone to the third and
				// second; the sixth and seventh append useDefaultZone to the second and third.
				_setEscalationMethod2 = CodeGenHelper.CreateMethod("SetEscalationRule", MemberAttributes.Override | MemberAttributes.Public, new CodeParameterDeclarationExpression[] { paramDateTime, paramDays, paramHours, paramMinutes, paramSeconds, paramRepeat });
				_setEscalationMethod2.Statements.Add(new CodeMethodInvokeExpression(setEscalationMethodReferenceExpression, new CodeExpression[] { argDateTime, argDays, argHours, argMinutes, argSeconds, argRepeat }));
			}
			Class.Members.Add(_setEscalationMethod2);

			if (_setEscalationMethod3 == null)
			{
				_setEscalationMethod3 = CodeGenHelper.CreateMethod("SetEscalationRule", MemberAttributes.Override | MemberAttributes.Public, new CodeParameterDeclarationExpression[] { paramDays, paramHours, paramMinutes, paramSeconds, paramRepeat });
				_setEscalationMethod3.Statements.Add(new CodeMethodInvokeExpression(setEscalationMethodReferenceExpression, new CodeExpression[] { argDays, argHours, argMinutes, argSeconds, argRepeat }));
			}
			Class.Members.Add(_setEscalationMethod3);

			if (_setEscalationMethod4 == null)
			{
				_setEscalationMethod4 = CodeGenHelper.CreateMethod("SetEscalationRule", MemberAttributes.Override | MemberAttributes.Public, new CodeParameterDeclarationExpression[] { paramDays, paramHours, paramMinutes, paramSeconds, paramRepeat, paramAvailabilityZone });
				_setEscalationMethod4.Statements.Add(new CodeMethodInvokeExpression(setEscalationMethodReferenceExpression, new CodeExpression[] { argDays, argHours, argMinutes, argSeconds, argRepeat, argAvailabilityZone }));
			}
			Class.Members.Add(_setEscalationMethod4);

			if (_setEscalationMethod5 == null)
			{
				_setEscalationMethod5 = CodeGenHelper.CreateMethod("SetEscalationRule", MemberAttributes.Override | MemberAttributes.Public, new CodeParameterDeclarationExpression[] { paramDateTime, paramDays, paramHours, paramMinutes, paramSeconds, paramRepeat, paramAvailabilityZone });
				_setEscalationMethod5.Statements.Add(new CodeMethodInvokeExpression(setEscalationMethodReferenceExpression, new CodeExpression[] { argDateTime, argDays, argHours, argMinutes, argSeconds, argRepeat, argAvailabilityZone }));
			}
			Class.Members.Add(_setEscalationMethod5);

			if (_setEscalationMethod6 == null)
			{
				_setEscalationMethod6 = CodeGenHelper.CreateMethod("SetEscalationRule", MemberAttributes.Override | MemberAttributes.Public, new CodeParameterDeclarationExpression[] { paramDateTime, paramDays, paramHours, paramMinutes, paramSeconds, paramRepeat, paramUseDefaultZone });
				_setEscalationMethod6.Statements.Add(new CodeMethodInvokeExpression(setEscalationMethodReferenceExpression, new CodeExpression[] { argDateTime, argDays, argHours, argMinutes, argSeconds, argRepeat, argUseDefaultZone }));
			}
			Class.Members.Add(_setEscalationMethod6);

			if (_setEscalationMethod7 == null)
			{
				_setEscalationMethod7 = CodeGenHelper.CreateMethod("SetEscalationRule", MemberAttributes.Override | MemberAttributes.Public, new CodeParameterDeclarationExpression[] { paramDays, paramHours, paramMinutes, paramSeconds, paramRepeat, paramUseDefaultZone });
				_setEscalationMethod7.Statements.Add(new CodeMethodInvokeExpression(setEscalationMethodReferenceExpression, new CodeExpression[] { argDays, argHours, argMinutes, argSeconds, argRepeat, argUseDefaultZone }));
			}
			Class.Members.Add(_setEscalationMethod7);
			
			
			#endregion Create Methods
		}
		#endregion Ctor
	}

	/// <summary>
	/// Wraps an event escalation action context. It adds a Destinations property that both reads
	/// and writes `this._context.Destinations`, plus the shared EventInstance property.
	/// </summary>
	internal sealed class EventEscalationActionCodeGenerator : EscalationActionCodeGenerator
	{
		#region Static Fields
		private static CodeMemberProperty _destinationsProperty;
		#endregion Static Fields

		#region Ctor
		public EventEscalationActionCodeGenerator(EscalationAction escalationAction)
			: base(escalationAction, "SourceCode.KO.EventEscalationActionContext")
		{
			if (EventEscalationActionCodeGenerator._destinationsProperty == null)
			{
				// Built once and shared by every action class this generator produces.
				EventEscalationActionCodeGenerator._destinationsProperty =
					CodeGenHelper.CreateProperty("Destinations", "SourceCode.KO.Destinations",
						MemberAttributes.Override | MemberAttributes.Public, true, true);

				CodeFieldReferenceExpression destinationsRef = 
					new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "Destinations");
				EventEscalationActionCodeGenerator._destinationsProperty.GetStatements.Add(
					new CodeMethodReturnStatement(destinationsRef));
				// The setter assigns the incoming value keyword to `this._context.Destinations`; a
				// fresh value expression emits the same text as the cached ValueExp.
				EventEscalationActionCodeGenerator._destinationsProperty.SetStatements.Add(
					new CodeAssignStatement(destinationsRef, new CodePropertySetValueReferenceExpression()));
			}
			Class.Members.Add(EventEscalationActionCodeGenerator._destinationsProperty);

			// EventInstance is the same cached property object that
			// EventEscalationRuleCodeGenerator adds.
			Class.Members.Add(EventInstanceProperty);

		}
		#endregion Ctor
	}

	/// <summary>
	/// Fixes `_context` to the event escalation rule context type and adds only EventInstance on
	/// top of the seven SetEscalationRule overloads.
	/// </summary>
	internal sealed class EventEscalationRuleCodeGenerator : EscalationRuleCodeGenerator
	{
		#region Ctor
		public EventEscalationRuleCodeGenerator(EscalationRule escalationRule)
			: base(escalationRule, "SourceCode.KO.EventEscalationRuleContext")
		{
			Class.Members.Add(EventInstanceProperty);
		}
		#endregion Ctor
	}
}
